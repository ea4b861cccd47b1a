using System.Collections.Generic;
using System.Runtime.Serialization;
using TelriNia.Xrm.Common.PowerMergeExtension;


namespace TelriNia.Xrm.Common.PowerMerge.PowerMergeExtension
{
    /// <summary>
    /// Only members marked DataMember cross the DataContractSerializer, so a new property needs
    /// DataMember to travel at all.
    /// </summary>
    [DataContract]
    public class QueryParameters
    {
        [DataMember]
        public string MethodName { get; set; }

        [DataMember]
        public string EntityName { get; set; }

        [DataMember]
        public string FetchXML { get; set; }

        /// <summary>
        /// Paging and count values are kept as strings, so nothing checks that they are numeric.
        /// Null or empty passes straight through to whoever parses them.
        /// </summary>
        [DataMember]
        public string PageNumber { get; set; }

        [DataMember]
        public string RecordCount { get; set; }

        [DataMember]
        public string DuplicateCount { get; set; }

        [DataMember]
        public string Character { get; set; }

        /// <summary>
        /// Paging state travels with MoreRecords, so the next request can resume the same query
        /// page.
        /// </summary>
        [DataMember]
        public string PagingCookie { get; set; }

        /// <summary>
        /// Value types are zero or false by default, so an unset MergeCount or MergeOption reads as
        /// 0. It cannot be told apart from an explicit 0.
        /// </summary>
        [DataMember]
        public int MergeCount { get; set; }

        [DataMember]
        public bool MoreRecords { get; set; }

        [DataMember]
        public bool IsEmailChecked { get; set; }

        [DataMember]
        public bool IsFirstNameChecked { get; set; }

        [DataMember]
        public bool IsLastNameChecked { get; set; }

        [DataMember]
        public bool IsAccountNameChecked { get; set; }

        [DataMember]
        public string MergeSession { get; set; }

        /// <summary>
        /// Holds results from earlier pages across round trips. It stays null unless a caller
        /// assigns a list, so readers must handle null.
        /// The getter hands out the list itself, not a copy, so changes a caller makes show up in
        /// this object.
        /// </summary>
        [DataMember]
        public List<MergeModel> PreviousPageRecords { get; set; }

        [DataMember]
        public string ExpError { get; set; }

        [DataMember]
        public string ClientUrl { get; set; }

        /// <summary>
        /// Stored as a plain int with no range check, so any value can be set here.
        /// </summary>
        [DataMember]
        public int MergeOption { get; set; }

    }
}
