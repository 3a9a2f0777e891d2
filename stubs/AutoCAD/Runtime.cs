// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime (not Autodesk's code): the attributes and base types the plug-in uses.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed partial class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed partial class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [Flags]
    public enum CommandFlags
    {
        Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, NoMultiple = 16,
        NoTileMode = 32, NoPaperSpace = 64, NoOem = 256, Undefined = 512, InProgress = 1024, Defun = 2048,
        NoNewStack = 65536, NoInternalLock = 131072, DocReadLock = 524288, DocExclusiveLock = 1048576,
        Session = 2097152, Interruptible = 4194304, NoHistory = 8388608, NoUndoMarker = 16777216,
        NoBlockEditor = 33554432, NoActionRecording = 67108864, ActionMacro = 134217728
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed partial class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(null, globalName, null, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(groupName, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        { GroupName = groupName; GlobalName = globalName; LocalizedNameId = localizedNameId; Flags = flags; }
        /// <summary>
        /// This stub drops contextMenuExtensionType, while AutoCAD's attribute keeps it as a
        /// property.
        /// </summary>
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags, Type contextMenuExtensionType)
            : this(groupName, globalName, localizedNameId, flags) { }
        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed partial class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public LispFunctionAttribute(string globalName, string localizedNameId) { GlobalName = globalName; LocalizedNameId = localizedNameId; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
    }

    public partial class RXClass
    {
        static readonly Dictionary<Type, RXClass> _classes = new Dictionary<Type, RXClass>();
        RXClass(Type type) { Type = type; }
        internal Type Type { get; }
        /// <summary>
        /// Putting AcDb in front of the type name matches AutoCAD for many classes but not all:
        /// DBDictionary gives AcDbDBDictionary here, while AutoCAD's class is AcDbDictionary.
        /// </summary>
        public string Name => "AcDb" + Type.Name;
        /// <summary>
        /// The DXF name here is the type name in upper case, which matches AutoCAD only where the
        /// two agree: BlockReference gives BLOCKREFERENCE here, while AutoCAD's DXF name for it is
        /// INSERT.
        /// </summary>
        public string DxfName => Type.Name.ToUpperInvariant();
        public bool IsDerivedFrom(RXClass other) => other.Type.IsAssignableFrom(Type);
        internal static RXClass Of(Type type)
        {
            lock (_classes)
            {
                if (!_classes.TryGetValue(type, out RXClass c)) _classes[type] = c = new RXClass(type);
                return c;
            }
        }
    }

    public abstract partial class RXObject : DisposableWrapper
    {
        public static RXClass GetClass(Type type) => RXClass.Of(type);
        public virtual RXClass GetRXClass() => RXClass.Of(GetType());
    }

    public abstract partial class DisposableWrapper : MarshalByRefObject, IDisposable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() { if (!IsDisposed) { IsDisposed = DisposeWrapper(); } }
        protected virtual bool DisposeWrapper() => false;
    }

    public enum ErrorStatus
    {
        OK = 0, NotApplicable = 3, InvalidInput = 5, KeyNotFound = 66, DuplicateKey = 69, NullObjectId = 86,
        WasErased = 87, NotOpenForWrite = 89, InvalidLayer = 100, DuplicateRecordName = 110, NotInDatabase = 117,
        UserBreak = 252, InvalidKey = 130, NoActiveTransactions = 145, NotTopTransaction = 146, FileNotFound = 286,
        InvalidIndex = 49, NullPtr = 8, GeneralModelingFailure = 1, BadDwgFile = 30, LockViolation = 404, WrongDatabase = 59
    }

    public partial class Exception : System.Exception
    {
        public Exception(ErrorStatus status) : base(status.ToString()) { ErrorStatus = status; }
        public Exception(ErrorStatus status, string message) : base(message) { ErrorStatus = status; }
        public ErrorStatus ErrorStatus { get; }
    }
}
