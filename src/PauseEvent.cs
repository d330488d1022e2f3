/*
 * An empty event type for the SDD event system; it carries no data, only its type.
 */
using MoreMountains.CorgiEngine;
using SDD.Events;
using UnityEngine;

public class PauseEvent : global::SDD.Events.Event
{

}
