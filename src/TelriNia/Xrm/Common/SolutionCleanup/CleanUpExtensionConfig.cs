using System.Diagnostics;

namespace TelriNia.Xrm.Common.SolutionCleanup
{
    /// <summary>
    /// Plain settings holder with no DataContract, so it carries no serialization contract of its
    /// own. Every field is a string and null until set, with no checks on any of them.
    /// </summary>
    public class CleanUpExtensionConfig
    {
        /// <summary>
        /// Hidden from the debugger so that watch windows list only the public properties, not each
        /// value twice.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _powerPackName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _entityName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _entityIdField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _nameField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _valueField;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _cleanupExtensionMessage;

        public string powerPackName 
		{ 
			get => _powerPackName; 
			set => _powerPackName = value; 
		} 

        public string entityName 
		{ 
			get => _entityName; 
			set => _entityName = value; 
		} 

        public string entityIdField 
		{ 
			get => _entityIdField; 
			set => _entityIdField = value; 
		} 

        public string nameField 
		{ 
			get => _nameField; 
			set => _nameField = value; 
		} 

        public string valueField 
		{ 
			get => _valueField; 
			set => _valueField = value; 
		} 

        public string cleanupExtensionMessage 
		{ 
			get => _cleanupExtensionMessage; 
			set => _cleanupExtensionMessage = value; 
		} 

    }
}
