// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime: the plug-in entry and command attributes.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>
    /// Holds only Modal and Session, while AutoCAD's CommandFlags also has Transparent, UsePickSet
    /// and others.
    /// </summary>
    [Flags]
    public enum CommandFlags { Modal = 0, Session = 0x200000 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandMethodAttribute : Attribute
    {
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; Flags = flags; }
    }
}
