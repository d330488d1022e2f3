/*
 * Holds one static flag, LoadSavedData, that is false until some code sets it.
 */
namespace Core.Scripts
{
public class GameStatics
{
    public static bool LoadSavedData;
}
}
