using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using TelriNia.Xrm.Common.PowerMergeExtension;


namespace TelriNia.Xrm.Common.PowerMerge.PowerMergeExtension
{
    /// <summary>
    /// Only members marked DataMember cross the DataContractSerializer. The hidden backing fields
    /// are never serialized under their own names, and a new property needs DataMember to travel at
    /// all.
    /// </summary>
    [DataContract]
    public class QueryParameters
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _methodName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _entityName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _fetchXml;

        /// <summary>
        /// Paging and count values are kept as strings, so nothing checks that they are numeric.
        /// Null or empty passes straight through to whoever parses them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _pageNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _recordCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _duplicateCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _character;

        /// <summary>
        /// Paging state travels with MoreRecords, so the next request can resume the same query
        /// page.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _pagingCookie;

        /// <summary>
        /// Value types are zero or false by default, so an unset MergeCount or MergeOption reads as
        /// 0. It cannot be told apart from an explicit 0.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _mergeCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _moreRecords;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isEmailChecked;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isFirstNameChecked;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isLastNameChecked;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _isAccountNameChecked;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _mergeSession;

        /// <summary>
        /// Holds results from earlier pages across round trips. It stays null unless a caller
        /// assigns a list, so readers must handle null.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<MergeModel> _previousPageRecords;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _expError;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _clientUrl;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _mergeOption;

        [DataMember]
        public string MethodName 
		{ 
			get => _methodName; 
			set => _methodName = value; 
		} 

        [DataMember]
        public string EntityName 
		{ 
			get => _entityName; 
			set => _entityName = value; 
		} 

        [DataMember]
        public string FetchXML 
		{ 
			get => _fetchXml; 
			set => _fetchXml = value; 
		} 

        [DataMember]
        public string PageNumber 
		{ 
			get => _pageNumber; 
			set => _pageNumber = value; 
		} 

        [DataMember]
        public string RecordCount 
		{ 
			get => _recordCount; 
			set => _recordCount = value; 
		} 

        [DataMember]
        public string DuplicateCount 
		{ 
			get => _duplicateCount; 
			set => _duplicateCount = value; 
		} 

        [DataMember]
        public string Character 
		{ 
			get => _character; 
			set => _character = value; 
		} 

        [DataMember]
        public string PagingCookie 
		{ 
			get => _pagingCookie; 
			set => _pagingCookie = value; 
		} 

        [DataMember]
        public int MergeCount 
		{ 
			get => _mergeCount; 
			set => _mergeCount = value; 
		} 

        [DataMember]
        public bool MoreRecords 
		{ 
			get => _moreRecords; 
			set => _moreRecords = value; 
		} 

        [DataMember]
        public bool IsEmailChecked 
		{ 
			get => _isEmailChecked; 
			set => _isEmailChecked = value; 
		} 

        [DataMember]
        public bool IsFirstNameChecked 
		{ 
			get => _isFirstNameChecked; 
			set => _isFirstNameChecked = value; 
		} 

        [DataMember]
        public bool IsLastNameChecked 
		{ 
			get => _isLastNameChecked; 
			set => _isLastNameChecked = value; 
		} 

        [DataMember]
        public bool IsAccountNameChecked 
		{ 
			get => _isAccountNameChecked; 
			set => _isAccountNameChecked = value; 
		} 

        [DataMember]
        public string MergeSession 
		{ 
			get => _mergeSession; 
			set => _mergeSession = value; 
		} 

        /// <summary>
        /// The getter hands out the list itself, not a copy, so changes a caller makes show up in
        /// this object.
        /// </summary>
        [DataMember]
        public List<MergeModel> PreviousPageRecords 
		{ 
			get => _previousPageRecords; 
			set => _previousPageRecords = value; 
		} 

        [DataMember]
        public string ExpError 
		{ 
			get => _expError; 
			set => _expError = value; 
		} 

        [DataMember]
        public string ClientUrl 
		{ 
			get => _clientUrl; 
			set => _clientUrl = value; 
		} 

        /// <summary>
        /// Stored as a plain int with no range check, so any value can be set here.
        /// </summary>
        [DataMember]
        public int MergeOption 
		{ 
			get => _mergeOption; 
			set => _mergeOption = value; 
		} 

    }
}
