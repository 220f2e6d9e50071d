// Stand-in for the CAD program's API (Gssoft.Gscad.Runtime): what the host finds the plug-in's start and commands by.
using System;

namespace Gssoft.Gscad.Runtime
{
    /// <summary>
    /// The plug-in's start: the host calls Initialize once the assembly is loaded and Terminate
    /// before it quits.
    /// </summary>
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        UsePickSet = 2
    }

    /// <summary>
    /// Marks a method the host runs when the command line names GlobalName.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal)
        {
        }

        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
            Flags = flags;
        }

        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    public abstract class RXObject
    {
        public static RXClass GetClass(Type type)
        {
            return new RXClass(type.Name.ToUpperInvariant());
        }
    }

    public class RXClass
    {
        public RXClass(string szDxfName)
        {
            DxfName = szDxfName;
        }

        public string DxfName { get; }
    }
}
