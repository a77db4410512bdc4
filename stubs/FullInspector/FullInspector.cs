// Stand-in for the FullInspector editor extension: its inspector attributes and serialized base
// types. The attributes only mark members for the editor; nothing reads them at run time.
using System;
using UnityEngine;

namespace FullInspector
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InspectorButtonAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InspectorShowIfAttribute : Attribute
    {
        public InspectorShowIfAttribute(string conditionalMemberName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class InspectorHideIfAttribute : Attribute
    {
        public InspectorHideIfAttribute(string conditionalMemberName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class InspectorNameAttribute : Attribute
    {
        public InspectorNameAttribute(string displayName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class InspectorOrderAttribute : Attribute
    {
        public InspectorOrderAttribute(double order)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class InspectorDropdownNameAttribute : Attribute
    {
        public InspectorDropdownNameAttribute(string displayName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class NotSerializedAttribute : Attribute
    {
    }

    public class FullSerializerSerializer
    {
    }

    /// <summary>A ScriptableObject whose data the given serializer writes.</summary>
    public abstract class BaseScriptableObject<TSerializer> : ScriptableObject
    {
        protected virtual void OnEnable()
        {
        }
    }
}

namespace FullInspector.Internal
{
    /// <summary>Base of an object that the inspector edits in place of a value.</summary>
    public abstract class fiValueProxyEditor
    {
    }
}
