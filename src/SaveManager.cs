/*
 * Captures the visual-novel scene's runtime state into a SaveData, serializes it with Newtonsoft
 * JSON and writes it to disk. That state covers player and camera positions, camera shake, object
 * transforms and active flags, Yarn variables, story log, looping sounds and cinematic state. The
 * file is Base64 of gzip-compressed UTF-8 or plain JSON, depending on UseCompressedFormat. Loading
 * is two steps: LoadData decodes the text into CurrentLoadedData, and ApplyLoadedData pushes it
 * back onto scene objects. Init must run first so savePath and storyLog are set; each entry point
 * calls it, and the initialized flag makes repeats harmless. A teleporter entering Exiting
 * triggers a save.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine.Teleporter;
using Yarn;
using Yarn.Unity;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using CharacterTalkEvents.YarnUtilities;
using Com.LuisPedroFonseca.ProCamera2D;

public class SaveManager : MonoBehaviour, MMEventListener<MMTeleportState>
{
    public static SaveManager _Instance;

    public static SaveManager Instance
    {
        get
        {
            // Lazy lookup: the first access searches the scene for an existing SaveManager and,
            // only if none is found, creates a new unnamed GameObject carrying one; later accesses
            // return the cached reference until it is destroyed and compares equal to null.
            if (_Instance == null)
            {
                _Instance = FindObjectOfType<SaveManager>();
                if (_Instance == null)
                {
                    var go = new GameObject();
                    _Instance = go.AddComponent<SaveManager>();
                }
            }
            return _Instance;
        }
    }

    /// <summary>
    /// Indicates whether we save the file compressed (final format), or as JSON (to debug save files).
    /// </summary>
    public bool UseCompressedFormat = true;

    /// <summary>
    /// The Savemanager's output file system. The default value points towards the local file system.
    /// </summary>
    private FileSource SaveSource = FileSource.Local;

    /// <summary>
    /// Set by Init to persistentDataPath plus gamedata.sav; used for every default write, for the
    /// existence check, deletion and the parameterless load.
    /// </summary>
    private string savePath = "";

    private StoryLog storyLog;
    public LoadedData CurrentLoadedData;
    private bool initialized = false;

    /// <summary>
    /// Local is the only member, so WriteFile's default branch throws for any other cast value.
    /// </summary>
    private enum FileSource
    {
        Local = 0,
    }

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (!initialized)
        {
            initialized = true;
            savePath = Application.persistentDataPath + "/gamedata.sav";
            storyLog = FindObjectOfType<StoryLog>();
            // Subscribed once here and removed in OnDestroy, so OnMMEvent receives teleport state
            // changes for this component's lifetime.
            this.MMEventStartListening<MMTeleportState>();
        }
    }

    private void OnDestroy()
    {
        this.MMEventStopListening<MMTeleportState>();
    }

    /// <summary>
    /// Write-side shape: Variables holds the Yarn Value objects as they sit in the variable
    /// storage, so their JSON form is whatever Newtonsoft produces for Value.
    /// </summary>
    [Serializable]
    public class SaveData
    {
        public Vec3Json CameraPos;
        public Vec3Json LastPosition;
        public YarnProCamCommander.ShakeData CameraShake;
        public CinematicEventHandler.CinematicStateData CinematicState;

        public List<Line> Logs = new List<Line>();
        public List<VNObjectData> VNObjectMovers = new List<VNObjectData>();
        public List<YarnObjectData> YarnObjectActives = new List<YarnObjectData>();
        public Dictionary<string, Value> Variables = new Dictionary<string, Value>();
        public List<LoopingSound> LoopingSounds = new List<LoopingSound>();

    }

    /// <summary>
    /// Read-side counterpart of SaveData with the same field names so the same JSON maps onto it;
    /// only Variables differs, reading each entry into a YarnParseVariableModel whose type number
    /// selects which typed member ApplyLoadedData uses.
    /// </summary>
    [Serializable]
    public class LoadedData
    {
        public Vec3Json CameraPos;
        public Vec3Json LastPosition;
        public YarnProCamCommander.ShakeData CameraShake;
        public CinematicEventHandler.CinematicStateData CinematicState;

        public List<Line> Logs = new List<Line>();
        public List<VNObjectData> VNObjectMovers = new List<VNObjectData>();
        public List<YarnObjectData> YarnObjectActives = new List<YarnObjectData>();
        public Dictionary<string, YarnParseVariableModel> Variables = new Dictionary<string, YarnParseVariableModel>();
        public List<LoopingSound> LoopingSounds = new List<LoopingSound>();

    }

    public class YarnParseVariableModel
    {
        public int type;
        public float AsNumber;
        public bool AsBool;
        public string AsString;
    }

    [Serializable]
    public class VNObjectData
    {
        public string Name;
        public Vec3Json Position;
        public Vec3Json Scale;
        public bool IsActive;
    }

    [Serializable]
    public class YarnObjectData
    {
        public string Name;
        public bool IsActive;
    }

    [Serializable]
    public class LoopingSound
    {
        public string SoundId;
        public string AudioGroup;
    }

    /// <summary>
    /// Plain x, y, z fields give a flat JSON object; the parameterless constructor lets the
    /// deserializer create instances before filling the fields.
    /// </summary>
    [Serializable]
    public class Vec3Json
    {
        public float x;
        public float y;
        public float z;

        public Vec3Json()
        {
        }

        public Vec3Json(Vector3 vector3)
        {
            x = vector3.x;
            y = vector3.y;
            z = vector3.z;
        }

        public Vector3 ToVec3()
        {
            return new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// Saves only while a loaded scene named VNScene is present; with none, nothing is written. A
    /// non-empty customSavePath overrides savePath.
    /// </summary>
    public void Save(string customSavePath = null)
    {
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);
            if(scene.name == "VNScene" && scene.isLoaded)
            {
                StartCoroutine(IESave(customSavePath));
            }
        }
        
    }

    /// <summary>
    /// Asynchronously save our game progress locally.
    /// </summary>
    /// <returns></returns>
    IEnumerator IESave(string customSavePath)
    {
        Init();

        // All capture and the file write run before the only yield, so the save finishes within
        // the frame StartCoroutine was called in.
        var data = new SaveData();
        var character = FindObjectOfType<MoreMountains.CorgiEngine.Character>();
        data.LastPosition = new Vec3Json(character.transform.position);


        // Without a StoryLog, Logs stays the empty list from the SaveData initializer.
        if (storyLog != null)
        {
            // The log list itself is assigned, so it is serialized as it stands when the JSON is
            // built below.
            data.Logs = storyLog.Logs;
        }

        var camera = FindObjectOfType<ProCamera2D>();
        data.CameraPos = new Vec3Json(camera.transform.position);

        var cameraCommander = FindObjectOfType<YarnProCamCommander>();
        data.CameraShake = cameraCommander.CurrentShakeData;

        // Objects are recorded by GameObject name, which is how ApplyLoadedData finds them again,
        // with world position and local scale.
        var vnObjectMovers = FindObjectsOfType<VNObjectMover>();
        foreach (var vnObject in vnObjectMovers)
        {
            var vnObjectData = new VNObjectData();
            vnObjectData.Name = vnObject.name;
            vnObjectData.Position = new Vec3Json(vnObject.transform.position);
            vnObjectData.Scale = new Vec3Json(vnObject.transform.localScale);
            vnObjectData.IsActive = vnObject.IsActive;
            data.VNObjectMovers.Add(vnObjectData);

        }

        var yarnObjects = FindObjectsOfType<YarnSetObjectActive>();
        foreach (var yarnObject in yarnObjects)
        {
            var yarnObjectData = new YarnObjectData();
            yarnObjectData.Name = yarnObject.name;
            yarnObjectData.IsActive = yarnObject.IsActive;
            data.YarnObjectActives.Add(yarnObjectData);

        }

        // Every entry of the shared variable storage is copied by key.
        foreach (var item in VariableStorageHolder.Instance.variables)
        {
            data.Variables.Add(item.Key, item.Value);
        }

        var soundManager = FindObjectOfType<YarnSoundManager>();
        for (int i = 0; i < soundManager.LoopingAudio.Count; i++)
        {
            var audio = soundManager.LoopingAudio[i];
            var yarnSound = new LoopingSound();
            // Looping audio is stored as clip name plus mixer group name, the two strings
            // ApplyLoadedData hands back to PlaySound; a source with no mixer group leaves
            // AudioGroup null.
            yarnSound.SoundId = audio.clip.name;
            if(audio.outputAudioMixerGroup != null)
            {
                yarnSound.AudioGroup = audio.outputAudioMixerGroup.name;
            }
            data.LoopingSounds.Add(yarnSound);
        }

        var cinematicEventHandler = GameObject.FindObjectOfType<CinematicEventHandler>();
        if(cinematicEventHandler != null)
        {
            data.CinematicState = cinematicEventHandler.CinematicState;
        }

        // Formatting.None keeps the JSON compact; ReferenceLoopHandling.Ignore makes Newtonsoft
        // skip a property pointing back to an object already being serialized instead of throwing.
        var json = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        });

        EncodeSaveFile(json, customSavePath);

        yield return null;
    }

    /// <summary>
    /// Save the data in the desired output UseCompressedFormat and SaveSource.
    /// </summary>
    /// <param name="json"></param>
    private void EncodeSaveFile(string json, string customSavePath = null)
    {
        string encoded = "";
        string encodedSavePath = "";

        // Compressed path: UTF-8 bytes, then gzip, then Base64 so the result is text that
        // File.WriteAllText can store.
        if (UseCompressedFormat)
        {
            var unencoded = Encoding.UTF8.GetBytes(json);

            using (var memory = new MemoryStream())
            {
                using (var zip = new GZipStream(memory, CompressionMode.Compress))
                {
                    zip.Write(unencoded, 0, unencoded.Length);
                }
                // The GZipStream is disposed before ToArray so its remaining compressed bytes and
                // footer are flushed into memory; MemoryStream.ToArray still works after the
                // stream is closed.
                encoded = Convert.ToBase64String(memory.ToArray());

                // In both formats a non-empty customSavePath wins; null or empty falls back to
                // savePath.
                if (!string.IsNullOrEmpty(customSavePath))
                {
                    encodedSavePath = customSavePath;
                } else
                {
                    encodedSavePath = savePath;
                }
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(customSavePath))
            {
                encodedSavePath = customSavePath;
                encoded = json;
            } 
            else
            {
                encodedSavePath = savePath;
                encoded = json;
            }
        }

        WriteFile(encodedSavePath, encoded);
    }

    private void WriteFile(string path, string content)
    {
        switch (SaveSource)
        {
            case FileSource.Local:
                File.WriteAllText(path, content);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Returns true if a save data exists.
    /// </summary>
    /// <returns></returns>
    public bool IsSaveDataExists()
    {
        // Checks only the default savePath, so files written to a custom path are not seen here,
        // by DeleteSaveData or by ResetData.
        return File.Exists(savePath);
    }

    /// <summary>
    ///  Deletes local save data.
    /// </summary>
    public void DeleteSaveData()
    {
        if (IsSaveDataExists())
        {
            File.Delete(savePath);
        }
    }

    [ContextMenu("Load")]
    public void LoadData()
    {
        Init();
        // Reads the default savePath; File.ReadAllText throws if the file does not exist, so
        // IsSaveDataExists can be checked first.
        var fileloaded = File.ReadAllText(savePath);
        LoadData(fileloaded);
    }

    public void LoadData(string data)
    {
        Init();
        // The text must match the current UseCompressedFormat: compressed data goes Base64 to gzip
        // to StreamReader, while plain text is parsed directly as JSON.
        if (UseCompressedFormat)
        {
            using (var memory = new MemoryStream(Convert.FromBase64String(data)))
            {
                using (var stream = new GZipStream(memory, CompressionMode.Decompress))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        string decodedjson = reader.ReadToEnd();
                        Debug.Log(decodedjson);
                        // Only stores the result; nothing in the scene changes until
                        // ApplyLoadedData runs.
                        CurrentLoadedData = JsonConvert.DeserializeObject<LoadedData>(decodedjson);

                    }
                }
            }
        } 
        else
        {
            CurrentLoadedData = JsonConvert.DeserializeObject<LoadedData>(data);
        }
    }

    public void ApplyLoadedData()
    {
        // Applies whatever LoadData last stored in CurrentLoadedData.
        ApplyLoadedData(CurrentLoadedData);
    }

    public void ApplyLoadedData(LoadedData loadedData)
    {
        Init();
        var character = FindObjectOfType<MoreMountains.CorgiEngine.Character>();
        // The player is moved only if a Character is in the scene.
        if (character != null)
            character.transform.position = loadedData.LastPosition.ToVec3();

        var cameraPos = loadedData.CameraPos;
        // Camera position is optional in the loaded data; when present the ProCamera2D is moved
        // straight to it.
        if (cameraPos != null)
        {
            var camera = FindObjectOfType<ProCamera2D>();
            camera.MoveCameraInstantlyToPosition(cameraPos.ToVec3());
        }

        var cameraCommander = FindObjectOfType<YarnProCamCommander>();
        // Shake state is always reconciled: a saved active shake is restarted from its data,
        // otherwise any current shake is stopped with a zero argument.
        if (loadedData.CameraShake.IsShaking)
        {
            cameraCommander.Shake(loadedData.CameraShake);
        }
        else
        {
            cameraCommander.StopShake(0);
        }

        for (int i = 0; i < loadedData.VNObjectMovers.Count; i++)
        {
            var vnObjectChild = loadedData.VNObjectMovers[i];
            // GameObject.Find matches by name and returns only active objects, so inactive or
            // renamed objects are skipped; with duplicate names only the first match found
            // receives the data.
            var obj = GameObject.Find(vnObjectChild.Name);
            if(obj != null)
            {
                obj.transform.position = vnObjectChild.Position.ToVec3();
                obj.transform.localScale = vnObjectChild.Scale.ToVec3();
                // Position and scale are restored before the active flag is set through the mover.
                obj.GetComponent<VNObjectMover>().SetActive(vnObjectChild.IsActive);
            }
        }

        for (int i = 0; i < loadedData.YarnObjectActives.Count; i++)
        {
            var yarnObjectChild = loadedData.YarnObjectActives[i];
            var obj = GameObject.Find(yarnObjectChild.Name);
            if(obj != null)
            {
                var yarnObjectActive = obj.GetComponent<YarnSetObjectActive>();
                if(yarnObjectActive != null)
                {
                    yarnObjectActive.SetObjectActive(yarnObjectChild.IsActive);
                }
                
            }
        }

        var soundManager = FindObjectOfType<YarnSoundManager>();
        for (int i = 0; i < loadedData.LoopingSounds.Count; i++)
        {
            var loopingSound = loadedData.LoopingSounds[i];

            // Each saved loop is started again by its group and clip name.
            soundManager.PlaySound(loopingSound.AudioGroup, loopingSound.SoundId, true, 0);
        }

        var variableStorage = VariableStorageHolder.Instance;
        // Clearing first means variables set in the current session but absent from the save do
        // not survive the load.
        variableStorage.Clear();
        foreach (var item in loadedData.Variables)
        {
            // The stored type number is compared with Yarn's Value.Type values and entries of any
            // other type are skipped; for example a type equal to (int)Value.Type.Bool restores
            // AsBool and ignores AsNumber and AsString.
            switch (item.Value.type)
            {
                case (int)Value.Type.Number:
                    variableStorage.SetValue(item.Key, item.Value.AsNumber);
                    break;
                case (int)Value.Type.String:
                    variableStorage.SetValue(item.Key, item.Value.AsString);
                    break;
                case (int)Value.Type.Bool:
                    variableStorage.SetValue(item.Key, item.Value.AsBool);
                    break;
            }
        }

        // The runner is found by the MainDialogueRunner tag and passed to AddLog for each saved
        // line, in saved order.
        var dialogueRunner = GameObject.FindWithTag("MainDialogueRunner").GetComponent<DialogueRunner>();
        if (storyLog != null)
        {
            for (int i = 0; i < loadedData.Logs.Count; i++)
            {
                var currentStory = loadedData.Logs[i];
                storyLog.AddLog(currentStory, dialogueRunner);
            }
        }

        var cinematicHandler = GameObject.FindObjectOfType<CinematicEventHandler>();
        if(cinematicHandler != null)
        {
            // Cinematic state is applied last, after positions, camera, objects, sounds, variables
            // and logs.
            cinematicHandler.ApplyCinematicState(loadedData.CinematicState);
        }
    }

    [ContextMenu("Reset Data")]
    public void ResetData()
    {
        // Same effect as DeleteSaveData, exposed in the inspector context menu.
        if (File.Exists(savePath))
            File.Delete(savePath);
    }

    /// <summary>
    /// This function is triggered whenever a Teleporter in our game changes its status.
    /// For example, when a player un-collides with a teleporter and it goes from Exiting to Idle.
    /// </summary>
    /// <param name="eventType"></param>
    public void OnMMEvent(MMTeleportState eventType)
    {
        // The two checks are independent: AfterDestination plays the door sound, Exiting saves.
        if (eventType == MMTeleportState.AfterDestination)
        {
            SoundManager.PlaySFX("FX2", "sfx", "sfx_door_train", false);
        }

        if(eventType == MMTeleportState.Exiting)
        {
            Debug.Log("Save data from teleportation");
            Save();
        }
    }
}
