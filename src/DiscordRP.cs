/*
 * Declares serializable UnityEvent subclasses that take one string argument, so Unity can store
 * listeners for them in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

using System;

[Serializable]
public class DiscordJoinEvent : UnityEvent<string>
{
}
[Serializable]
public class DiscordSpectateEvent : UnityEvent<string>
{
}
