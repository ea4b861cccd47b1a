/*
 * Runs a duplicate-merge screen: Execute reads a prefixed or plain JSON request, copies its
 * criteria into fields and dispatches to methods that count matching rows, merge duplicates page
 * by page, list system views or check a license. Each page is built in a fixed order.
 * ValidateExpression adds an active-state condition, AddPaggingInformation and CallXMLAppend add
 * paging and one criteria filter, and CallRetreivemultiple runs the query and stores the next page
 * number and cookie. FetchforPrimary and GetDublicateCount compare each row with a current primary
 * record through CompareData, and FetchforPrimary merges the matches into it. The primary is
 * carried between calls in _PrevPageRecords, and results leave through the DataMember properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Crm.Sdk.Messages;
using TelriNia.Xrm.PowerPack.Registration;
using TelriNia.Xrm.Common.PowerMerge.PowerMergeExtension;
using Power_Merge.Utilities;
using System.Runtime.Serialization;

namespace TelriNia.Xrm.Common.PowerMergeExtension
{
    /// <summary>
    /// Only members marked DataMember are serialized. Most of their getters read private fields
    /// that Execute and its helpers fill during a single call, so those fields are the real output
    /// of a request.
    /// </summary>
    [DataContract]
    public class PowerMergeUIExtension : POExtension
    {
        #region UIElements

        #region Trace
        /// <summary>
        /// Created in Execute before any dispatch. The helper methods call Error and Info on it
        /// without a null check, so they must run only after Execute has set it. Execute's own
        /// catch blocks test for null because creating the logger can itself fail.
        /// </summary>
        PluginLogger _logger;
        #endregion

        /// <summary>
        /// Filled only by GetSaveAsRules, and only when at least one view comes back; otherwise it
        /// stays null and Views returns null.
        /// </summary>
        List<SystemViewsRecord> ViewList;

        #region ObjectTypeCode

        /// <summary>
        /// Rows per merge page. It starts at 10 and SetBachSize sets 21 or 10 from the client URL.
        /// The count methods set 4995 through the BatchSize property, and that value then reaches
        /// only the stamped query copy in _FetchXML.
        /// </summary>
        private int _BatchSize = 10;
        /// <summary>
        /// Copied from FetchforPrimary's running merge counter after each successful MergeRequest,
        /// so it holds the number of merges made in this call.
        /// </summary>
        private int _MergeCount = 0;
        /// <summary>
        /// Incremented by MergerecordsHelper for each merge that fails with a service fault; such a
        /// failure is logged and the walk over the page goes on.
        /// </summary>
        private int _MergeErrorCount = 0;
        /// <summary>
        /// When non-empty, SetBachSize reads how it ends to choose the batch size before a merge
        /// page is built.
        /// </summary>
        private string _ClientUrl = "";
        private int _RecordCounter = 0;
        /// <summary>
        /// Set to the batch size as text by both CallRetriveMultipleRequestMergeAll overloads.
        /// </summary>
        private string _ErrorMessageex = "";
        /// <summary>
        /// True only when a dispatch branch in Execute completes; any exception leaves it false and
        /// escapes Execute instead. ValidateLicenseKey also sets it false before throwing.
        /// </summary>
        private bool _Success = false;
        /// <summary>
        /// Set when ValidateExpression returns false, in which case the merge or count method
        /// returns before any query runs.
        /// </summary>
        private bool _InActiveView = false;
        /// <summary>
        /// Mirrors CurrentRegistrationConfirmed from the license check, and is forced false when
        /// that check fails.
        /// </summary>
        private bool _LicenseStatus = false;
        /// <summary>
        /// Carries a message for the client: the license failure text, or a fixed text when the
        /// total-count query fails with a query-block error.
        /// </summary>
        private string _ErrorMessage = "";

        /// <summary>
        /// The empty setters exist only because DataContract serialization needs a set accessor.
        /// Incoming values are dropped, and the backing fields are filled only from the query
        /// parameters inside Execute. BatchSize alone keeps the value, which the count methods set.
        /// </summary>
        [DataMember]
        public int BatchSize { get { return _BatchSize; } set { _BatchSize = value; } }

        [DataMember]
        public int MergeCount { get { return _MergeCount; } set { ;} }

        [DataMember]
        public int MergeErrorCount { get { return _MergeErrorCount; } set { ;} }

        [DataMember]
        public string ClientUrl { get { return _ClientUrl; } set { ;} }

        [DataMember]
        public string ErrorMessageex { get { return _ErrorMessageex; } set { ;} }

        [DataMember]
        public bool Success { get { return _Success; } set { ;} }

        [DataMember]
        public bool InActiveView { get { return _InActiveView; } set { ;} }

        [DataMember]
        public bool LicenseStatus { get { return _LicenseStatus; } set { ;} }

        [DataMember]
        public string ErrorMessage { get { return _ErrorMessage; } set { ;} }

        [DataMember]
        public List<SystemViewsRecord> Views { get { return ViewList; } set { ;} }
        #endregion

        #region Merge Criteria

        /// <summary>
        /// The Checked flags choose which fields CompareData compares and which single field
        /// CallXMLAppend filters on. Most branches copy them from the request, but
        /// TakeCriteriaCheckStatus derives all eight flags from the view's columns instead.
        /// </summary>
        private bool _IsEmailChecked = false;
        /// <summary>
        /// The Enabled flags are set only by TakeCriteriaCheckStatus, from the columns the view
        /// selects.
        /// </summary>
        private bool _IsEmailEnabled = false;
        private bool _IsFirstNameChecked = false;
        private bool _IsFirstNameEnabled = false;
        private bool _IsLastNameChecked = false;
        private bool _IsLastNameEnabled = false;
        private bool _IsAccountNameEnabled = false;
        private bool _IsAccountNameChecked = false;

        [DataMember]
        public bool IsEmailChecked { get { return _IsEmailChecked; }set { ;} }

        [DataMember]
        public bool IsEmailEnabled { get { return _IsEmailEnabled; } set { ;} }

        /// <summary>
        /// Unlike most of its neighbours, this setter stores the incoming value; IsLastNameChecked
        /// and IsLastNameEnabled do the same.
        /// </summary>
        [DataMember]
        public bool IsFirstNameChecked { get { return _IsFirstNameChecked; } set { _IsFirstNameChecked = value; } }

        [DataMember]
        public bool IsFirstNameEnabled { get { return _IsFirstNameEnabled; } set { ;} }

        [DataMember]
        public bool IsLastNameChecked { get { return _IsLastNameChecked; } set { _IsLastNameChecked = value; } }

        [DataMember]
        public bool IsLastNameEnabled { get { return _IsLastNameEnabled; } set { _IsLastNameEnabled = value; } }

        [DataMember]
        public bool IsAccountNameEnabled { get { return _IsAccountNameEnabled; } set { ;} }

        [DataMember]
        public bool IsAccountNameChecked { get { return _IsAccountNameChecked; } set { ; } }

        #endregion

        /// <summary>
        /// Carries the primary record (element 0) from one page to the next through the client,
        /// which sends it back as PreviousPageRecords, until it is replaced or cleared.
        /// </summary>
        List<MergeModel> _PrevPageRecords = new List<MergeModel>();
        [DataMember]
        public List<MergeModel> PrevPageRecords { get { return _PrevPageRecords; } set { ;} }

        #region Pagging

        List<EntityRecord> _RecordSource = new List<EntityRecord>();

        /// <summary>
        /// Filled by the count methods: the aggregate RowCount in the three-argument
        /// GetRecordsCount, or the number of rows fetched in GetRecordsCounterPageEx.
        /// </summary>
        [DataMember]
        public int Totalrecords { get { return _Totalrecords; } set { ;} }

        /// <summary>
        /// Cleared when the count query succeeds. Set to a fixed text when a count fault's detail
        /// message contains the error code tested in GetRecordsCount.
        /// </summary>
        [DataMember]
        public string TotalrecordsMore { get { return _TotalrecordsMore; } set { ;} }

        /// <summary>
        /// An integer: the number of rows GetDublicateCount matched to a primary record on the
        /// fetched page.
        /// </summary>
        [DataMember]
        public int DuplicateCountText { get { return _DuplicateCountText; } set { ;} }

        /// <summary>
        /// Set after each merge to text such as "3 records Merged." built from the running count;
        /// it stays null when nothing was merged.
        /// </summary>
        [DataMember]
        public string MergeStatus { get { return _MergeStatus; } set { ;} }

        /// <summary>
        /// Starts at 1 and is moved to the next page number by CallRetreivemultiple whenever the
        /// service reports more records.
        /// </summary>
        [DataMember]
        public int PageNumber { get { return _PageNumber; } set { ;} }

        /// <summary>
        /// The paging cookie from the last fetch when more records exist, otherwise null. Execute
        /// also sets it from the request before some count and merge calls.
        /// </summary>
        [DataMember]
        public string PageCookie { get { return _PageCookie; } set { ;} }

        /// <summary>
        /// The query as stamped by xmlBuilder with page and count, taken after ValidateExpression
        /// but before AddPaggingInformation and CallXMLAppend change it.
        /// </summary>
        [DataMember]
        public string FetchXml { get { return _FetchXML; } set { ;} }

        /// <summary>
        /// True when the last fetch reported more records. The three-argument GetRecordsCount sets
        /// it false after a count query that returned rows.
        /// </summary>
        [DataMember]
        public bool MoreRecords { get {return _MoreRecords; } set { ;} }

        /// <summary>
        /// The value written into the criteria condition that CallXMLAppend adds to the query.
        /// </summary>
        [DataMember]
        public string Character { get { return _Character; } set { ;} }
        #endregion

        /// <summary>
        /// Updatable attribute names of the entity, refilled by GetMetadataAttributes and handed to
        /// AddPaggingInformation. Each entry has only attributename set.
        /// </summary>
        List<AttributeMetaInfo> AttributeMetadataCache = new List<AttributeMetaInfo>();
        List<EntityRecord> FistLoad = new List<EntityRecord>();

        #region VariablesUsedInUIOperations
        private int _Totalrecords = 0;
        private string _TotalrecordsMore = string.Empty;
        private int _DuplicateCountText= 0;
        private string _MergeStatus= null;
        private int _PageNumber = 1;
        private string _PageCookie = null;
        private string _FetchXML =  null;
        private bool _MoreRecords = false;
        private string _Character = null;
        /// <summary>
        /// Echoed back as MergeSession. The plain JSON path copies it only when the request value
        /// is not blank, and the prefixed paths copy it as sent.
        /// </summary>
        private string _MergeSession = null;
        /// <summary>
        /// Text from the request that the merge methods write to the log at Info level when it is
        /// not blank.
        /// </summary>
        private string _ExpError = "";
        /// <summary>
        /// Passed unchanged to AddPaggingInformation on every paging call.
        /// </summary>
        private int _MergeOption = 0;

        [DataMember]
        public string MergeSession { get { return _MergeSession; } set { ;} }

        [DataMember]
        public string ExpError { get { return _ExpError; } set { ;} }

        [DataMember]
        public int MergeOption { get { return _MergeOption; } set { ;} }
        #endregion

        /// <summary>
        /// Taken from the service provider in Execute and handed to the logger.
        /// </summary>
        ITracingService TraceService = null;
        /// <summary>
        /// Entry point called from the client side. Dispatches on the prefix of the query string or on the method name of the deserialized query parameters.
        /// </summary>
        /// <param name="queryParametersJsonString"></param>
        /// <param name="pvdr"></param>
        /// <param name="svc"></param>
        /// <returns></returns>
        
        public override string Execute(string queryParametersJsonString, System.IServiceProvider pvdr, IOrganizationService svc)
        {
            // The execution context supplies the user id for the service below and the
            // organization id and name for the license check.
            var context = (IPluginExecutionContext)pvdr.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory serviceFactory = (IOrganizationServiceFactory)pvdr.GetService(typeof(IOrganizationServiceFactory));
            // Queries and merges run through this service, created for the calling user, rather
            // than through the svc argument.
            var service = serviceFactory.CreateOrganizationService(context.UserId);
            TraceService = (ITracingService)pvdr.GetService(typeof(ITracingService)); 

            try
            {

                // Blank input throws here, and the generic catch below turns it into an Exception
                // whose text begins with the "There is an error while executing.." prefix.
                if (string.IsNullOrWhiteSpace(queryParametersJsonString)) throw new POExtensionException("No search term was found.");


                // The logger reads its settings from, and writes log rows to, the record types
                // named in this configuration.
                _logger = PluginLogger.CreateInstance(new PluginLoggerConfig { ConfigEntityName = "new_dedupemSystemSetting", ConfigPrimaryAttributeName = "new_name", ConfigValueAttributeName = "new_value", LogEntityName = "new_dedupemexceptionlogs", LogPrimaryAttributeName = "new_name", LogLevelAttributeName = "new_loglevel", LogMessageAttributeName = "new_exceptionmessage" }, service, TraceService);

                QueryParameters queryParameters;
                // The order of tests matters because "PowerMergeNew" also starts with
                // "PowerMerge". For "PowerMergeNew{...}" the second clause fails and the next
                // branch takes it, while "PowerMerge{...}" lands here.
                if (queryParametersJsonString.StartsWith("PowerMerge") && !queryParametersJsonString.StartsWith("PowerMergeNew"))
                {
                    // Skips the ten characters of "PowerMerge" so that only the JSON remains.
                    string sParameters = queryParametersJsonString.Substring(10);
                    var Parameters = DeSerialize(sParameters);

                    int PageNumber = 1;
                    // int.Parse throws on non-numeric text, which ends in the generic catch below.
                    if (!string.IsNullOrWhiteSpace(Parameters.PageNumber)) PageNumber = int.Parse(Parameters.PageNumber);

                    // Previous-page records are replaced only when the client sends a non-empty
                    // list. Otherwise the list starts empty.
                    if (Parameters.PreviousPageRecords != null && Parameters.PreviousPageRecords.Count > 0)
                    {
                        _PrevPageRecords = Parameters.PreviousPageRecords;
                    }
                    // When the client announces no more records, the cookie is dropped so the
                    // fetch runs without one.
                    if (!Parameters.MoreRecords)
                    {
                        _PageCookie = null;
                        Parameters.PagingCookie = null;
                    }

                    _MergeSession = Parameters.MergeSession;
                    _MoreRecords = Parameters.MoreRecords;
                    _IsEmailChecked = Parameters.IsEmailChecked;
                    _IsFirstNameChecked = Parameters.IsFirstNameChecked;
                    _IsLastNameChecked = Parameters.IsLastNameChecked;
                    _IsAccountNameChecked = Parameters.IsAccountNameChecked;
                    _ExpError = Parameters.ExpError;
                    _ClientUrl = Parameters.ClientUrl;
                    _MergeOption = Parameters.MergeOption;
                    // This overload takes the cookie from the request and, unlike the one used for
                    // RetrieveMergeAll, does not run ValidateExpression, so no state condition is
                    // added.
                    CallRetriveMultipleRequestMergeAll(Parameters.FetchXML, Parameters.EntityName, PageNumber, Parameters.PagingCookie, Parameters.Character, service);

                    _Success = true;
                    return ToJSONString();
                }
                else if (queryParametersJsonString.StartsWith("PowerMergeNew"))
                {
                    // Skips the thirteen characters of "PowerMergeNew".
                    string sParameters = queryParametersJsonString.Substring(13);
                    var Parameters = DeSerialize(sParameters);

                    int PageNumber = 1;
                    if (!string.IsNullOrWhiteSpace(Parameters.PageNumber)) PageNumber = int.Parse(Parameters.PageNumber);

                    if (Parameters.PreviousPageRecords != null && Parameters.PreviousPageRecords.Count > 0)
                    {
                        _PrevPageRecords = Parameters.PreviousPageRecords;
                    }

                    _MergeSession = Parameters.MergeSession;
                    _MoreRecords = Parameters.MoreRecords;
                    _IsEmailChecked = Parameters.IsEmailChecked;
                    _IsFirstNameChecked = Parameters.IsFirstNameChecked;
                    _IsLastNameChecked = Parameters.IsLastNameChecked;
                    _IsAccountNameChecked = Parameters.IsAccountNameChecked;
                    // Same cookie reset as in the merge branch above, done here after the flags
                    // are copied.
                    if (!Parameters.MoreRecords)
                    {
                        _PageCookie = null;
                        Parameters.PagingCookie = null;
                    }
                    // Counts duplicates on one page; the count method fetches up to 4999 rows
                    // whatever batch size is passed.
                    GetRecordsCount(Parameters.EntityName, Parameters.FetchXML, PageNumber, Parameters.PagingCookie, BatchSize, Parameters.Character, service);

                    _Success = true;
                    return ToJSONString();
                }
                // Input without either prefix is read as plain JSON and routed by MethodName.
                queryParameters = DeSerialize(queryParametersJsonString);


                if (queryParameters == null) throw new POExtensionException("Cannot deserialize Query Parameters.");
                // Keeps any session already set when the request carries none.
                if (!string.IsNullOrWhiteSpace(queryParameters.MergeSession)) _MergeSession = queryParameters.MergeSession;
                // A null MethodName throws and lands in the generic catch. A name matching no
                // branch runs nothing, leaves _Success false and reaches the return at the end.
                if (queryParameters.MethodName.Equals("RetrieveAllSambleMemberList"))
                {
                    GetSaveAsRules(queryParameters.EntityName, service);
                    _Success = true;
                }
                else if (queryParameters.MethodName.Equals("LoadDataPlugin"))
                {
                    // Throws when no confirmed license exists, so _Success is set only for a
                    // confirmed one.
                    ValidateLicenseKey(context, pvdr);
                    _Success = true;
                }
                else if (queryParameters.MethodName.Equals("GetRecordsCountForNextPrev"))
                {
                    int pageNumber = 1;
                    if (!string.IsNullOrWhiteSpace(queryParameters.PageNumber)) pageNumber = int.Parse(queryParameters.PageNumber);
                    _PageCookie = queryParameters.PagingCookie;
                    // Counts all matching rows with one aggregate query, not page by page.
                    GetRecordsCount(queryParameters.FetchXML,queryParameters.EntityName,service);
                    _Success = true;
                }

                else if (queryParameters.MethodName.Equals("GetRecordsCountForNextPrevEx"))
                {
                    int pageNumber = 1;
                    if (!string.IsNullOrWhiteSpace(queryParameters.PageNumber)) pageNumber = int.Parse(queryParameters.PageNumber);
                    _PageCookie = queryParameters.PagingCookie;
                    // Counts the rows of a single page of up to 4999, starting from the given page
                    // and cookie.
                    GetRecordsCounterPageEx(queryParameters.FetchXML, queryParameters.EntityName, pageNumber, queryParameters.PagingCookie, service);
                    _Success = true;
                }
                else if (queryParameters.MethodName.Equals("SameClick"))
                {
                    _IsEmailChecked = queryParameters.IsEmailChecked;
                    _IsFirstNameChecked = queryParameters.IsFirstNameChecked;
                    _IsLastNameChecked = queryParameters.IsLastNameChecked;
                    _IsAccountNameChecked = queryParameters.IsAccountNameChecked;
                    // Uses the client's own criteria flags, not flags derived from the view's
                    // columns.
                    GetRecordsCountForSameClick(queryParameters.FetchXML, queryParameters.EntityName,queryParameters.Character, service);
                    _Success = true;
                }
                else if (queryParameters.MethodName.Equals("RetrieveMergeAll"))
                {
                    // Defaults to 0 here rather than 1, so when no page number is sent
                    // FetchforPrimary keeps the carried primary; it clears it only on page 1.
                    int pageNumber = 0;
                    if (!string.IsNullOrWhiteSpace(queryParameters.PageNumber)) pageNumber = int.Parse(queryParameters.PageNumber);
                    _PageCookie = queryParameters.PagingCookie;
                    _MoreRecords = queryParameters.MoreRecords;
                    _IsEmailChecked = queryParameters.IsEmailChecked;
                    _IsFirstNameChecked = queryParameters.IsFirstNameChecked;
                    _IsLastNameChecked = queryParameters.IsLastNameChecked;
                    _IsAccountNameChecked = queryParameters.IsAccountNameChecked;
                    _ExpError = queryParameters.ExpError;
                    _ClientUrl = queryParameters.ClientUrl;
                    _MergeOption = queryParameters.MergeOption;
                    // This overload validates the query first and takes its cookie from
                    // _PageCookie, set a few lines above.
                    CallRetriveMultipleRequestMergeAll(queryParameters.FetchXML, queryParameters.EntityName,pageNumber, queryParameters.Character, service);
                    _Success = true;
                }
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> e)
            {
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                if (_logger != null) _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            catch (System.TimeoutException e)
            {
                // Timeout and communication errors are rethrown as plain Exceptions without being
                // logged.
                string errorMessage = "Time out error.";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                throw new Exception(errorMessage);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                string errorMessage = "Communication error.";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                throw new Exception(errorMessage);
            }
            catch (Exception e)
            {
                // Helpers already wrap their errors into plain Exceptions, so most failures reach
                // this catch and get the prefix twice, for example "There is an error while
                // executing..There is an error while executing..X".
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                if (_logger != null) _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            // Reached only by the plain JSON path; both prefixed branches return inside the try.
            return ToJSONString();
        }

        #region LicenseValidation

        /// <summary>
        /// Reads the license status and throws when it is not confirmed. The POExtensionException
        /// is replaced by a plain Exception with the same text, which Execute then logs and wraps
        /// again. Other exceptions from GetLicenceKey pass through unchanged.
        /// </summary>
        void ValidateLicenseKey(IPluginExecutionContext context, System.IServiceProvider pvdr) {
            try
            {

                LicenseKeyStatus status = GetLicenceKey(context.OrganizationId, context.OrganizationName, pvdr);
                _LicenseStatus = status.CurrentRegistrationConfirmed;

                if (!status.CurrentRegistrationConfirmed)
                {
                    _Success = false;
                    _LicenseStatus = false;
                    _ErrorMessage = "No valid License Key found.";
                    throw new POExtensionException("No valid License Key found.");
                }
            }
            catch (POExtensionException)
            {
                throw new Exception("No valid License Key found.");
            }
            
        }
        
        #endregion


        #region StartMerging
        /// <summary>
        /// Builds, runs and merges one page. The steps depend on their order: ValidateExpression
        /// rewrites the query and may stop the call, the batch size is set before anything reads
        /// BatchSize, and the metadata cache is filled before AddPaggingInformation receives it.
        /// </summary>
        void CallRetriveMultipleRequestMergeAll(string FetchXml, string EntityName,int pageNumber, string character, IOrganizationService service)
        {
            string pagingCookie = null;
            _RecordCounter = 0;
            try
            {
                if(!string.IsNullOrWhiteSpace(_ExpError)){
                    _logger.Info(_ExpError); 
                }

                // FetchXml is replaced through ref with the rewritten query, which now uses single
                // quotes.
                bool canPrceed = ValidateExpression(ref FetchXml);
                if (!canPrceed)
                {
                    _InActiveView = true;
                    // No query runs, so the client sees InActiveView with an unchanged merge
                    // count.
                    return;
                }
                // Without a client URL the batch size keeps its current value.
                if (!string.IsNullOrWhiteSpace(_ClientUrl)) SetBachSize(_ClientUrl);

                pagingCookie = _PageCookie;
                _Character = character;

                // The copy for the client is stamped before paging and criteria are added.
                _FetchXML = xmlBuilder(FetchXml, null, pageNumber, BatchSize);
                GetMetadataAttributes(EntityName, service);
                FetchXml = Power_Merge.Utilities.XMLUtility.AddPaggingInformation(FetchXml, pageNumber, BatchSize, EntityName, pagingCookie, _IsEmailChecked, _IsFirstNameChecked, _IsLastNameChecked, _IsAccountNameChecked, AttributeMetadataCache, _MergeOption);
                _ErrorMessageex = _BatchSize.ToString();

                // The single-quoted pattern can match because ValidateExpression turned double
                // quotes into single quotes.
                FetchXml = FetchXml.Replace(" no-lock='true'", string.Empty);
                FetchXml = CallXMLAppend(EntityName, FetchXml, character);
                // Applied again after CallXMLAppend, which re-serializes the whole document.
                FetchXml = FetchXml.Replace(" no-lock='true'", string.Empty);
                // Fetches one page and, as a side effect, updates _PageNumber, _PageCookie and
                // _MoreRecords for the client.
                List<Entity> list = CallRetreivemultiple(FetchXml, pageNumber, pagingCookie, BatchSize, service);
                // An empty page skips the merge walk, so the carried primary stays as it was.
                if (list != null && list.Count > 0) FetchforPrimary(EntityName, pageNumber, service, list);
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> e)
            {
                // Errors from the steps above are logged where needed and rethrown as plain
                // Exceptions, which Execute wraps again.
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            catch (System.TimeoutException e)
            {
                string errorMessage = "Time out error.";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                throw new Exception(errorMessage);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                string errorMessage = "Communication error.";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                throw new Exception(errorMessage);
            }
            catch (Exception e)
            {
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }
        /// <summary>
        /// Same page pipeline as the overload above, but it takes its cookie from the caller and
        /// skips ValidateExpression. The query therefore keeps whatever state filters it already
        /// had, and _InActiveView is never set here.
        /// </summary>
        void CallRetriveMultipleRequestMergeAll(string FetchXml, string EntityName,int pageNumber, string pagingCookie, string character, IOrganizationService service)
        {
            _RecordCounter = 0;
            try
            {
                if (!string.IsNullOrWhiteSpace(_ExpError))
                {
                    _logger.Info(_ExpError);
                }
                if (!string.IsNullOrWhiteSpace(_ClientUrl)) SetBachSize(_ClientUrl);

                _ErrorMessageex = _BatchSize.ToString();
                _Character = character;
                _FetchXML = xmlBuilder(FetchXml, null, pageNumber, BatchSize);
                GetMetadataAttributes(EntityName, service);
                FetchXml = Power_Merge.Utilities.XMLUtility.AddPaggingInformation(FetchXml, pageNumber, BatchSize, EntityName, pagingCookie, _IsEmailChecked, _IsFirstNameChecked, _IsLastNameChecked, _IsAccountNameChecked, AttributeMetadataCache, _MergeOption);
                FetchXml = FetchXml.Replace(" no-lock='true'", string.Empty);
                FetchXml = CallXMLAppend(EntityName, FetchXml, character);
                List<Entity> list = CallRetreivemultiple(FetchXml, pageNumber, pagingCookie, BatchSize, service);
                if (list != null && list.Count > 0) FetchforPrimary(EntityName, pageNumber, service, list);
                
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> e)
            {
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            catch (System.TimeoutException e)
            {
                string errorMessage = "Time out error.";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                throw new Exception(errorMessage);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                string errorMessage = "Communication error.";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                throw new Exception(errorMessage);
            }
            catch (Exception e)
            {
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Adds one and-filter to every element named entity, holding a single condition on the
        /// first checked field in a fixed priority, with the value from character. Link-entity
        /// elements are not matched. Entity names outside the three cases come back re-serialized
        /// but otherwise unchanged. Example: a contact query with email and last name checked gets
        /// only an emailaddress1 condition.
        /// </summary>
        string CallXMLAppend(string EntityName, string FetchXml, string character)
        {
            string result = "";
            try
            {
                // Parsing happens before the blank check, so null or empty input throws here and
                // goes to the catch.
                XDocument docFetch = XDocument.Parse(FetchXml);
                if (!string.IsNullOrWhiteSpace(FetchXml))
                {
                    switch (EntityName)
                    {
                        case "account":
                            foreach (XElement entity in docFetch.Descendants("entity"))
                            {
                                bool isFilterAdded = false;
                                XElement filter = new XElement("filter");
                                filter.Add(new XAttribute("type", "and"));
                                // For accounts, email together with account name filters on name,
                                // not on email. First and last name flags are ignored for this
                                // entity.
                                if (IsEmailChecked && IsAccountNameChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "name"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                else if (IsEmailChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "emailaddress1"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                else if (IsAccountNameChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "name"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                // No filter element is added when none of the flags for this
                                // entity is set.
                                if (isFilterAdded) entity.Add(filter);
                            }
                            break;

                        case "contact":
                            foreach (XElement entity in docFetch.Descendants("entity"))
                            {
                                bool isFilterAdded = false;
                                XElement filter = new XElement("filter");
                                filter.Add(new XAttribute("type", "and"));
                                if (IsEmailChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "emailaddress1"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                else if (IsFirstNameChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "firstname"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                else if (IsLastNameChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "lastname"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                else if (IsAccountNameChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    // For contacts the account criterion filters on the attribute
                                    // named by EntityHelper.fn_ParentAccountName.
                                    condition.Add(new XAttribute("attribute", EntityHelper.fn_ParentAccountName));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                if (isFilterAdded) entity.Add(filter);
                            }
                            break;

                        // The third case uses the same priority as contact but filters on
                        // companyname for the account criterion.
                        case "":
                            foreach (XElement entity in docFetch.Descendants("entity"))
                            {
                                bool isFilterAdded = false;
                                XElement filter = new XElement("filter");
                                filter.Add(new XAttribute("type", "and"));
                                if (IsEmailChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "emailaddress1"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                else if (IsFirstNameChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "firstname"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                else if (IsLastNameChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "lastname"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                else if (IsAccountNameChecked)
                                {
                                    XElement condition = new XElement("condition");
                                    condition.Add(new XAttribute("attribute", "companyname"));
                                    condition.Add(new XAttribute("operator", ""));
                                    condition.Add(new XAttribute("value", character + ""));
                                    filter.Add(condition);
                                    isFilterAdded = true;
                                }
                                if (isFilterAdded) entity.Add(filter);
                            }
                            break;
                    }
                }
                // The XDocument output uses double quotes again.
                result = docFetch.ToString();
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, the message gets no prefix before it is logged and
                // rethrown.
                string errorMessage = "";
                if (!string.IsNullOrWhiteSpace(ex.Message)) errorMessage = errorMessage + ex.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            return result;
        }

        /// <summary>
        /// Counts duplicates on one page using the request's flags. It validates the query like the
        /// merge path, but it does not refill the metadata cache before AddPaggingInformation.
        /// </summary>
        void GetRecordsCountForSameClick(string FetchXml, string EntityName, string character, IOrganizationService service)
        {
            _RecordCounter = 0;
            try
            {
                bool canPrceed = ValidateExpression(ref FetchXml);
                if (!canPrceed)
                {

                    _InActiveView = true;
                    return;
                }
                _Character = character;
                // Without a cookie the count always starts from page 1; with one, the page number
                // held in _PageNumber is used.
                if (_PageCookie == null)
                _PageNumber = 1;
                
                _FetchXML = xmlBuilder(FetchXml, null, _PageNumber, BatchSize);
                FetchXml = Power_Merge.Utilities.XMLUtility.AddPaggingInformation(FetchXml, _PageNumber, BatchSize, EntityName, _PageCookie, _IsEmailChecked, _IsFirstNameChecked, _IsLastNameChecked, _IsAccountNameChecked, AttributeMetadataCache, _MergeOption);
                FetchXml = FetchXml.Replace(" no-lock='true'", string.Empty);
                FetchXml = CallXMLAppend(EntityName, FetchXml, character);
                // Up to 4999 rows per request; CallRetreivemultiple advances _PageNumber and
                // _PageCookie when more exist.
                List<Entity> list1 = CallRetreivemultiple(FetchXml, _PageNumber, _PageCookie, 4999, service);
                // The count walk may also replace the carried primary in _PrevPageRecords.
                _DuplicateCountText = GetDublicateCount(list1);

            }
            catch (Exception)
            {

                throw;
            }
        }
        /// <summary>
        /// Reports how many rows one page holds. Setting BatchSize to 4995 affects only the stamped
        /// copy for the client, and the fetch itself asks for 4999. TakeCriteriaCheckStatus runs on
        /// the view query before FetchXml is rebuilt from EntityName, so the flags follow the
        /// view's columns.
        /// </summary>
        void GetRecordsCounterPageEx(string FetchXml, string EntityName, int pageNumber, string pagingCookie, IOrganizationService service)
        {
            try
            {
                BatchSize = 4995;
                _FetchXML = xmlBuilder(FetchXml, null, pageNumber, BatchSize);
                TakeCriteriaCheckStatus(FetchXml, EntityName);
                FetchXml = "" + EntityName + "" + EntityName + "";

                List<Entity> list = CallRetreivemultiple(FetchXml, pageNumber, pagingCookie, 4999, service);
                if (list != null) _Totalrecords = list.Count;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Counts duplicates on one page with the request's flags and cookie. ValidateExpression is
        /// not called, so no state condition is added.
        /// </summary>
        void GetRecordsCount(string EntityName, string FetchXML, int pageNumber, string pagingCookie, int batchSize, string character, IOrganizationService service)
        {
            try
            {
                _FetchXML = xmlBuilder(FetchXML, null, pageNumber, BatchSize);
                _Character = character;
                FetchXML = Power_Merge.Utilities.XMLUtility.AddPaggingInformation(FetchXML, pageNumber, BatchSize, EntityName, pagingCookie, _IsEmailChecked, _IsFirstNameChecked, _IsLastNameChecked, _IsAccountNameChecked, AttributeMetadataCache, _MergeOption);
                FetchXML = FetchXML.Replace(" no-lock='true'", string.Empty);
                FetchXML = CallXMLAppend(EntityName, FetchXML, character);
                List<Entity> list = CallRetreivemultiple(FetchXML, pageNumber, pagingCookie, 4999, service);
                _DuplicateCountText = GetDublicateCount(list);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Gets the total number of matching rows in one aggregate query. After ValidateExpression
        /// adds the state condition, TakeCriteriaCheckStatus sets the criteria flags from the
        /// view's columns and CreateQueryForCount builds the count query.
        /// </summary>
        void GetRecordsCount(string FetchXml, string EntityName, IOrganizationService service)
        {
            string pagingCookie = null;
            int pageNumber = 1;
            // The 4995 reaches only the stamped copy in _FetchXML.
            BatchSize = 4995;
            try
            {
                _Totalrecords = 0;
                bool canPrceed = ValidateExpression(ref FetchXml);
                if (!canPrceed)
                {
                    _InActiveView = true;
                    return;
                }
                _FetchXML = xmlBuilder(FetchXml, pagingCookie, pageNumber, BatchSize);
                TakeCriteriaCheckStatus(FetchXml, EntityName);
                string countFetchXml = Power_Merge.Utilities.XMLUtility.CreateQueryForCount(EntityName, FetchXml, "", "");
                try
                {
                    EntityCollection entityCollection = service.RetrieveMultiple(new FetchExpression(countFetchXml));
                    if (entityCollection != null && entityCollection.Entities.Count > 0)
                    {
                        foreach (Entity record in entityCollection.Entities)
                        {
                            // The value is read from the aliased RowCount column. When several
                            // rows come back, the last one wins.
                            if (record.Attributes.Contains("RowCount"))
                            {
                                if (record.Attributes["RowCount"] != null)
                                {
                                    _Totalrecords = Convert.ToInt32(((AliasedValue)record.Attributes["RowCount"]).Value);
                                    _TotalrecordsMore = "";

                                }
                            }
                        }
                        // Set false only when the count query returned at least one row.
                        _MoreRecords = false;
                    }
                }
                catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> e)
                {
                    // Service faults are swallowed: the count stays 0 and Execute still reports
                    // success. Only the two messages below tell the client what happened.
                    string ExceptionMessage = "";
                    string ExceptionDetails = "";
                    if (e.Detail != null && !string.IsNullOrWhiteSpace(e.Detail.Message))
                    {
                        ExceptionMessage = e.Detail.Message;
                        // Matched by the code string within the detail message.
                        if (ExceptionMessage.Contains("0x80044150"))
                        {
                            _TotalrecordsMore = "Too Many Duplicates";
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(e.Message))
                    {
                        ExceptionDetails = e.Message;
                        // Matched by text in the fault message; the message shown to the user
                        // names the entity.
                        if (ExceptionDetails.Contains("Query block has exceeded"))
                        {
                            _ErrorMessage = "This view uses a relationship with more finds than out current engine can support. View:- " + EntityName;

                        }
                    }

                    
                }

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Loads the entity's attribute metadata with a generic RetrieveEntity request and rebuilds
        /// the cache. The logical name is lowercased, and MetadataId is Guid.Empty so the lookup
        /// goes by name.
        /// </summary>
        void GetMetadataAttributes(string EntityName,IOrganizationService service)
        {
            try
            {
                OrganizationRequest _oReq = new OrganizationRequest();
                _oReq.RequestName = "RetrieveEntity";
                _oReq["EntityFilters"] = EntityFilters.Attributes;
                _oReq["LogicalName"] = EntityName.ToLower();
                _oReq["MetadataId"] = Guid.Empty;
                _oReq["RetrieveAsIfPublished"] = true;
                OrganizationResponse _oResp = service.Execute(_oReq);
                ParameterCollection _pams = _oResp.Results;
                EntityMetadata metadata = null;
                // When the response lacks EntityMetadata, metadata stays null and the loop below
                // throws. The catch reports that as "Error while executing" followed by the
                // message.
                if (_pams.ContainsKey("EntityMetadata")) metadata = _pams["EntityMetadata"] as EntityMetadata;
                // Cleared first so that repeated calls do not stack entries.
                AttributeMetadataCache.Clear();
                foreach (AttributeMetadata attributeMetadata in metadata.Attributes)
                {
                    // The nullable flags compare with true, so a null IsValidForUpdate excludes
                    // the attribute and a null IsPrimaryId does not.
                    if (attributeMetadata.IsValidForUpdate == true && attributeMetadata.AttributeType != AttributeTypeCode.Uniqueidentifier && attributeMetadata.IsPrimaryId != true)
                    {
                        string label = "";
                        if (attributeMetadata.DisplayName.UserLocalizedLabel != null)
                            label = attributeMetadata.DisplayName.UserLocalizedLabel.Label;
                        else
                            label = attributeMetadata.LogicalName;
                        AttributeMetaInfo attributeInfo = new AttributeMetaInfo();
                        attributeInfo.attributename = attributeMetadata.LogicalName;
                        AttributeMetadataCache.Add(attributeInfo);
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "Error while executing";
                if (!string.IsNullOrWhiteSpace(ex.Message)) errorMessage += ex.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// Derives the criteria flags from the columns the view selects, ignoring the request's
        /// values. All eight flags are cleared first. The first pass sets Enabled flags and
        /// collects column names into a comma list, and the second pass sets Checked flags from
        /// that list. Example: an account view selecting emailaddress1, firstname and name enables
        /// and checks email and account name only.
        /// </summary>
        void TakeCriteriaCheckStatus(string FetchXml,string entityName)
        {
            _IsEmailChecked = false;
            _IsEmailEnabled = false;
            _IsFirstNameChecked = false;
            _IsFirstNameEnabled = false;
            _IsLastNameChecked = false;
            _IsLastNameEnabled = false;
            _IsAccountNameEnabled = false;
            _IsAccountNameChecked = false;
            bool isParentPresent = false;
            string character = string.Empty;
            XmlDocument fetchXmlDoc = new XmlDocument();
            
            fetchXmlDoc.LoadXml(FetchXml);
            
            // Matches attribute children of elements named entity, so link-entity columns are not
            // seen.
            foreach (XmlNode node in fetchXmlDoc.SelectNodes("//entity/attribute"))
            {
                if (node.Name.Equals("attribute"))
                {
                    if (node.Attributes.Count > 0)
                    {
                        if (node.Attributes["name"] != null)
                        {
                            switch (node.Attributes["name"].Value)
                            {
                                case "emailaddress1":
                                    _IsEmailEnabled = true;
                                    character += "," + "emailaddress1";
                                    break;

                                case "firstname":

                                    // First and last name never count for accounts.
                                    _IsFirstNameEnabled = (entityName == "account" ? false : true);
                                    character += "," + "firstname";
                                    break;

                                case "lastname":

                                    _IsLastNameEnabled = (entityName == "account" ? false : true);
                                    character += "," + "lastname";
                                    break;

                                case "name":

                                    // The name column sets the account flag except for contact and
                                    // one other excluded entity name.
                                    _IsAccountNameEnabled = (entityName != "contact" && entityName != "");
                                    character += "," + "name";
                                    break;

                                // A parent account or company name column turns the account
                                // criterion on for any entity; this is applied after the loop.
                                case "parentaccountid":
                                    isParentPresent = true;
                                    character += "," + "parentaccountid";
                                    break;

                                case "companyname":

                                    isParentPresent = true;
                                    character += "," + "companyname";
                                    break;
                            }
                        }
                    }
                }
            }
            if (isParentPresent) _IsAccountNameEnabled = true;
            // Splitting ",emailaddress1,name" gives an empty first entry, which no case matches.
            string[] values = character.Split(',');
            isParentPresent = false;
                for (int i = 0; i < values.Length; i++)
                {
                    string value = values[i];
                    switch (value)
                    {
                        case "emailaddress1":
                            _IsEmailChecked = true;
                            break;

                        case "firstname":

                            _IsFirstNameChecked = (entityName == "account" ? false : true);
                            break;

                        case "lastname":

                            _IsLastNameChecked = (entityName == "account" ? false : true);
                            break;

                        case "name":

                            _IsAccountNameChecked = (entityName != "contact" && entityName != "");
                            break;

                        case "parentaccountid":

                            isParentPresent = true;
                            break;

                        case "companyname":

                            isParentPresent = true;
                            break;
                    }
                }
                // As in the first pass, a parent or company column forces the account flag on.
                if (isParentPresent) _IsAccountNameChecked = true;
            
        }

        /// <summary>
        /// Joins the message and stack trace with up to two levels of inner exception messages. It
        /// returns an empty string when the top message is blank, whatever the inner exceptions
        /// hold.
        /// </summary>
        string getAllExceptionMessage(Exception ex)
        {
            string ExceptionMessage = "";
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(ex.Message))
            {
                sb.AppendLine(ex.Message);
                sb.AppendLine(ex.StackTrace);
                ExceptionMessage = "Inner Exception Details" + Environment.NewLine;
                if (ex.InnerException != null)
                {
                    sb.Append(ExceptionMessage);
                    sb.Append(ex.InnerException.Message);
                    if (ex.InnerException.InnerException != null)
                    {
                        sb.Append(Environment.NewLine);
                        sb.Append(ex.InnerException.InnerException.Message);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Points the license check at the settings record named New_LicenseKey and hands it, with
        /// the product name and provider, to LicenseKeyStatus. ValidateLicenseKey then reads
        /// CurrentRegistrationConfirmed from the result.
        /// </summary>
        private TelriNia.Xrm.PowerPack.Registration.LicenseKeyStatus GetLicenceKey(Guid _OrganizationId, string _OrganizationName, IServiceProvider _ServiceProvider ){
            ConfigEntityInfo licenseKeyEntityInfo = new ConfigEntityInfo
            {
                EntityName = "new_dedupemSystemSetting",
                NameField = "new_name",
                ValueField = "new_value",
                NameFieldValue = "New_LicenseKey"
            };

            return new LicenseKeyStatus(licenseKeyEntityInfo, "PowerMerge", _ServiceProvider);
        }


        /// <summary>
        /// Parses the text with DTD processing prohibited, so a query carrying a DOCTYPE throws
        /// instead of being expanded, then stamps it through the XmlDocument overload.
        /// </summary>
        private string xmlBuilder(string FetchXml, string PagingCookie, int PageNumber, int NumberOfRecords){
            System.IO.StringReader reader=new StringReader(FetchXml);
            XmlTextReader txtreader =new XmlTextReader(reader);
            txtreader.DtdProcessing = DtdProcessing.Prohibit;
            XmlDocument _doc = new XmlDocument();
            _doc.Load(txtreader);
            return xmlBuilder(_doc, PagingCookie, PageNumber, NumberOfRecords);
        }

        /// <summary>
        /// Adds paging-cookie, page and count to the root element and writes the document back out.
        /// XmlAttributeCollection.Append replaces an attribute of the same name, so stamping a
        /// query that already has page or count overwrites them. A null cookie adds nothing and
        /// leaves any existing cookie in place. Example: page 2 with count 10 gives the root
        /// page="2" count="10".
        /// </summary>
        private string xmlBuilder(XmlDocument FetchDocument, string PagingCookie, int PageNumber, int NumberOfRecords){
            XmlAttributeCollection Atts = FetchDocument.DocumentElement.Attributes;

            if (null != PagingCookie)
            {
                XmlAttribute cookieAttr = FetchDocument.CreateAttribute("paging-cookie");
                cookieAttr.Value = PagingCookie;
                Atts.Append(cookieAttr);
            }

            XmlAttribute pageAttr = FetchDocument.CreateAttribute("page");
            pageAttr.Value = System.Convert.ToString(PageNumber);
            Atts.Append(pageAttr);

            XmlAttribute countAttr = FetchDocument.CreateAttribute("count");
            countAttr.Value = System.Convert.ToString(NumberOfRecords);
            Atts.Append(countAttr);

            StringBuilder sb = new StringBuilder(1024);
            StringWriter stringWriter = new StringWriter(sb);

            XmlTextWriter writer = new XmlTextWriter(stringWriter);
            FetchDocument.WriteTo(writer);
            writer.Close();

            return sb.ToString();
        }

        /// <summary>
        /// True when the cache holds an entry with this attribute name whose type is Lookup.
        /// </summary>
        private bool CehckEmailChanges(string character){
            var IsChecked = AttributeMetadataCache.Where(X => X.attributename == character && X.attributetype == AttributeTypeCode.Lookup).ToList();
            bool isAdd = false;

            if (IsChecked.Count > 0) isAdd = true;

            return isAdd;
        }

        /// <summary>
        /// Reads QueryParameters from JSON. The text is encoded as UTF-16 little-endian bytes,
        /// which the JSON reader detects. Malformed input throws, and a JSON null yields null,
        /// which Execute rejects.
        /// </summary>
        private QueryParameters DeSerialize(string jsonString){
            QueryParameters parameters = null;

            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.Unicode.GetBytes(jsonString)))
            {
                var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(QueryParameters));

                parameters = ser.ReadObject(ms) as QueryParameters;
                
            }
            return parameters;
        }

        /// <summary>
        /// Writes the parameters as JSON into a memory stream, rewinds it so the reader starts at
        /// the beginning, and returns the text.
        /// </summary>
        string ToJSONString(QueryParameters parameter)
        {
            System.IO.MemoryStream stream1 = new System.IO.MemoryStream();
            var ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(QueryParameters));
            ser.WriteObject(stream1, parameter);
            stream1.Position = 0;
            System.IO.StreamReader sr = new System.IO.StreamReader(stream1);
            return sr.ReadToEnd();
        }
        #endregion

        /// <summary>
        /// Turns a fetched row into a MergeModel and appends it to _PrevPageRecords, which is how a
        /// primary record is carried to the next call. Each attribute keeps its key, its CLR type
        /// name and a text value, so that GetAttributeObject can rebuild it later.
        /// </summary>
        void FetchXMLResults(Entity e)
        {
            try
            {
                var res = new MergeModel();
                if (e != null)
                {
                    res.Primary_Id = e.Id;
                    
                    res.First_Name = e.Contains(EntityHelper.fn_First_Name) ? e[EntityHelper.fn_First_Name].ToString() : "";
                    res.Last_Name = e.Contains(EntityHelper.fn_Last_Name) ? e[EntityHelper.fn_Last_Name].ToString() : "";
                    res.Email = e.Contains(EntityHelper.fn_Email) ? e[EntityHelper.fn_Email].ToString() : "";
                    res.AccountName = e.Contains(EntityHelper.fn_AccountName) ? e[EntityHelper.fn_AccountName].ToString() : "";
                    res.CompanyName = e.Contains(EntityHelper.fn_CompanyName) ? e[EntityHelper.fn_CompanyName].ToString() : "";

                    // Account name falls back to company name, the same rule CompareData applies.
                    if (res.AccountName =="" && res.CompanyName!="")
                    {
                        res.AccountName = res.CompanyName;
                    }

                    res.State_Code = e.Contains(EntityHelper.fn_State_Code) ? e[EntityHelper.fn_State_Code].ToString() : "";
                    res.EntityName = e.LogicalName;
                    // Without a parent customer, an empty reference is stored rather than null.
                    if (e.Attributes.ContainsKey(EntityHelper.fn_Parent_Customer))
                    {
                        EntityReference prt = e.GetAttributeValue<object>(EntityHelper.fn_Parent_Customer) as EntityReference;
                        res.Parent_Customer = new EntRefrence() { Id = prt.Id.ToString(), LogicalName = prt.LogicalName };
                    }
                    else
                        res.Parent_Customer = new EntRefrence();
                    res.attributeCollection = new List<KeyValuePairs>();

                    foreach (KeyValuePair<string, object> att in e.Attributes)
                    {
                        KeyValuePairs keyValue = new KeyValuePairs();
                        keyValue.Key = att.Key;
                        // The full type name, such as "Microsoft.Xrm.Sdk.Money", is what
                        // GetAttributeObject switches on. A null attribute value makes GetType
                        // throw, and the catch wraps that.
                        keyValue.Type = att.Value.GetType().ToString();
                        switch (keyValue.Type)
                        {
                            case ("Microsoft.Xrm.Sdk.OptionSetValue"):
                                keyValue.Value = ((OptionSetValue)att.Value).Value.ToString();
                                break;
                            case ("Microsoft.Xrm.Sdk.Money"):
                                keyValue.Value = ((Money)att.Value).Value.ToString();
                                break;
                            // References keep only Id and LogicalName, in EntRefrence, and leave
                            // Value unset.
                            case ("Microsoft.Xrm.Sdk.EntityReference"):
                                var entRef = att.Value as EntityReference;
                                keyValue.EntityRefrence = new EntRefrence();
                                keyValue.EntityRefrence.Id = entRef.Id.ToString();
                                keyValue.EntityRefrence.LogicalName = entRef.LogicalName;
                                break;
                            // Other types are kept as ToString text. GetAttributeObject can
                            // rebuild only Guid, Boolean, String and Int32 from such text, so
                            // other values, such as dates, are dropped when the primary is
                            // rebuilt.
                            default:
                                keyValue.Value = att.Value.ToString();
                                break;
                        }
                        res.attributeCollection.Add(keyValue);
                    }


                    // Appended, not replaced: callers either clear the list first or call this
                    // only when it is empty, so this row becomes element 0.
                    _PrevPageRecords.Add(res);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(ex.Message)) errorMessage = errorMessage + ex.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage); 
            }

        }

        /// <summary>
        /// Same conversion from an EntityRecord, appending to _PrevPageRecords. The parent customer
        /// is stored only when its Id is not Guid.Empty. Attributes whose key contains the parent
        /// customer name are skipped, and attributeCollection stays null when no other attribute
        /// exists.
        /// </summary>
        void FetchXMLResults(EntityRecord e)
        {
            var res = new MergeModel();
            if (e != null)
            {
                res.Primary_Id = e.Primary_Id;
               
                res.First_Name = e.First_Name;

                res.Last_Name = e.Last_Name;

                res.Email = e.Email;

                res.AccountName = e.AccountName;

                res.State_Code = e.State_Code;

                res.CompanyName = e.CompanyName;

                if (e.Parent_Customer != null && e.Parent_Customer.Id != Guid.Empty)
                {
                    EntRefrence prt = new EntRefrence();
                    prt.Id = e.Parent_Customer.Id.ToString();
                    prt.LogicalName = e.Parent_Customer.LogicalName;
                    res.Parent_Customer = prt;
                }

                else
                    res.Parent_Customer = new EntRefrence();

                foreach (var att in e.attributeCollection)
                {
                    if (!att.Key.Contains(EntityHelper.fn_Parent_Customer))
                    {
                        if(res.attributeCollection==null)
                        res.attributeCollection = new List<KeyValuePairs>();
                        KeyValuePairs keyValue = new KeyValuePairs();
                        keyValue.Key = att.Key;
                        keyValue.Type = att.Value.GetType().ToString();
                        switch (keyValue.Type)
                        {
                            case ("Microsoft.Xrm.Sdk.OptionSetValue"):
                                keyValue.Value = ((OptionSetValue)att.Value).Value.ToString();
                                break;
                            case ("Microsoft.Xrm.Sdk.Money"):
                                keyValue.Value = ((Money)att.Value).Value.ToString();
                                break;
                            case ("Microsoft.Xrm.Sdk.EntityReference"):
                                var entRef = att.Value as EntityReference;
                                keyValue.EntityRefrence = new EntRefrence();
                                keyValue.EntityRefrence.Id = entRef.Id.ToString();
                                keyValue.EntityRefrence.LogicalName = entRef.LogicalName;
                                break;
                            default:
                                keyValue.Value = att.Value.ToString();
                                break;
                        }
                        res.attributeCollection.Add(keyValue);
                    }
                }

                _PrevPageRecords.Add(res);
            }
        }

        /// <summary>
        /// Rebuilds an SDK value from the type name and text stored in a KeyValuePairs entry. It
        /// returns null when the type is unknown or the text does not parse. Examples:
        /// ("System.Int32", "42") gives 42, an option set text of "-1" gives null, and a blank
        /// string gives null.
        /// </summary>
        private static object GetAttributeObject(string type, string value, EntRefrence entityRefrence)
        {
            switch (type)
            {
                case ("Microsoft.Xrm.Sdk.OptionSetValue"):
                    int optionSetValue = -1;
                    if (Int32.TryParse(value, out optionSetValue))
                    {
                        if (optionSetValue > -1)
                        {
                            return new OptionSetValue { Value = optionSetValue };
                        }
                    }
                    break;
                case ("System.Guid"):
                    Guid guidValue = Guid.Empty;
                    if (Guid.TryParse(value, out guidValue))
                    {
                        return guidValue;
                    }
                    break;
                case ("System.Boolean"):
                    bool isBoolValue = false;
                    if (bool.TryParse(value, out isBoolValue))
                    {
                        return isBoolValue;
                    }
                    break;
                case ("System.String"):
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }
                    break;
                case ("System.Int32"):
                    int isIntValue = 0;
                    if (Int32.TryParse(value, out isIntValue))
                    {
                        return isIntValue;
                    }
                    break;
                case ("Microsoft.Xrm.Sdk.Money"):
                    decimal MoneyValue = 0;
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        if (decimal.TryParse(value, out MoneyValue))
                        {
                            return new Money(MoneyValue);
                        }
                    }
                    break;
                case ("Microsoft.Xrm.Sdk.EntityReference"):
                    if (entityRefrence != null && !string.IsNullOrWhiteSpace(entityRefrence.Id))
                    {
                        // new Guid throws on a malformed id, unlike the TryParse used for plain
                        // Guid values.
                        return new EntityReference() { Id = new Guid(entityRefrence.Id), LogicalName = entityRefrence.LogicalName };
                    }
                    break;

                default:
                    // Type names outside the switch, such as System.DateTime, fall through to
                    // null.
                    break;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds an Entity from a carried MergeModel so that it can act as the primary record.
        /// Attributes whose value GetAttributeObject cannot rebuild are left out, so the rebuilt
        /// primary can hold fewer attributes than the fetched row did. A null attributeCollection
        /// makes the loop throw, which the catch logs and wraps.
        /// </summary>
        private Entity MergeAttributeMapping(MergeModel item)
        {
            Entity res = new Entity();
            try
            {
                res.Id = item.Primary_Id;
                res.LogicalName = item.EntityName;
                foreach (var att in item.attributeCollection)
                {
                    var currentAtt = att;
                    KeyValuePair<string, object> attribute=new KeyValuePair<string,object>();

                    object attributeValue = GetAttributeObject(currentAtt.Type, currentAtt.Value, currentAtt.EntityRefrence);
                    if (attributeValue != null)
                    {
                        attribute = new KeyValuePair<string, object>(currentAtt.Key, attributeValue);
                        res.Attributes.Add(attribute);
                    }
                }
            }
            catch (Exception ex)
            {
                string exceptionMessage = "There is error .." + (!string.IsNullOrWhiteSpace(ex.Message) ? ex.Message : "");
                _logger.Error(exceptionMessage);
                throw new Exception(exceptionMessage);
            }
            return res;
        }

        /// <summary>
        /// Stamps the query with page, count and cookie, runs it once and returns that page's rows.
        /// It never returns null. When more rows exist it stores the next page number and the new
        /// cookie in the fields; otherwise it clears the cookie. Example: page 3 with more records
        /// leaves _PageNumber at 4.
        /// </summary>
        List<Entity> CallRetreivemultiple(string FetchXml , int PageNumber, string PagingCookie, int FetchCount, IOrganizationService service)
        {
            List<Entity> results = new List<Entity>();
            try
            {
                string fetchQuery = xmlBuilder(FetchXml, PagingCookie, PageNumber, FetchCount);
                RetrieveMultipleRequest fetchRequest1 = new RetrieveMultipleRequest()
                {
                    Query = new FetchExpression(fetchQuery)
                };
                // The returned collection carries the rows, the MoreRecords flag and the cookie
                // read below.
                EntityCollection collection = ((RetrieveMultipleResponse)service.Execute(fetchRequest1)).EntityCollection;
                results = results.Concat(collection.Entities).ToList();
                if (collection.MoreRecords)
                {
                    PageNumber++;
                    _PageNumber = PageNumber;
                    _PageCookie = collection.PagingCookie;
                    _MoreRecords = true;
                }
                else
                {
                    // Only the local copy is cleared here; the field on the next line is what
                    // callers read.
                    PagingCookie = null;
                    _PageCookie = null;
                    _MoreRecords = false;
                }
            }
            catch (Exception ex) {
                string errorMessage = "There is an error in CallRetreivemultiple :- " + (!string.IsNullOrWhiteSpace(ex.Message) ? ex.Message : "");
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
            return results;
        }

        /// <summary>
        /// Walks one page of rows and merges each duplicate into the current primary. Rows are
        /// compared only with the primary in force, and the first active row that does not match
        /// becomes the new primary, so duplicates are found only among consecutive rows. Example
        /// with email checked: rows A and B share one email, and C and D share another; B is merged
        /// into A and D into C. MergeResponse counts active rows handled, and 1 means a primary
        /// must still be chosen.
        /// </summary>
        void FetchforPrimary(string EntityName, int pageNumber, IOrganizationService service, List<Entity> list)
        {
            int MergeResponse = 0;
            List<Entity> results = new List<Entity>();
            int primaryStateCode = -1;
            Entity PrimaryRecord = null;
            // Running merge total, passed by ref to MergerecordsHelper and copied into
            // _MergeCount.
            int x = 0;
            int stateCode = -1;
            StringBuilder sb = new StringBuilder(" ");
            MergeErrorCount = 0;
            try
            {
                // On page 1 any carried primary is dropped, so the first active row is chosen
                // afresh.
                if (pageNumber == 1 && _PrevPageRecords != null) _PrevPageRecords = new List<MergeModel>();
                // A carried primary is rebuilt from element 0. With none, MergeResponse becomes 1,
                // so the first active row is taken as primary.
                if (_PrevPageRecords != null && _PrevPageRecords.Count > 0) PrimaryRecord = MergeAttributeMapping(_PrevPageRecords[0]);
                else
                    MergeResponse++;
                if (list != null && list.Count > 0)
                {
                    sb.Append(string.Format("Number of records in record set : {0}", list.Count));
                foreach (Entity lst in list)
                {
                    // Rows without a statecode value are skipped entirely and do not advance
                    // MergeResponse.
                    if (lst.Attributes.Contains("statecode"))
                    {
                        stateCode = ((OptionSetValue)lst.Attributes["statecode"]).Value;
                        // Inactive rows are skipped without advancing MergeResponse.
                        if (!stateCode.Equals(0)) continue;

                        if (MergeResponse.Equals(1) && !(_PrevPageRecords.Count > 0))
                        {
                            PrimaryRecord = lst;
                            FetchXMLResults(lst);
                            MergeResponse++;
                            sb.Append(string.Format("sucessfully saved primary record count :{0}" + Environment.NewLine, MergeResponse));
                        }
                        else
                        {
                            // On a continuing page the carried primary can come back as the first
                            // active row. It is skipped once instead of being compared with
                            // itself.
                            if (MergeResponse.Equals(0) && PrimaryRecord != null)
                            {
                                if (PrimaryRecord.Id == lst.Id)
                                {
                                    MergeResponse++;
                                    continue;
                                }
                            }

                            // A rebuilt primary with no attributes compares nothing, and the row
                            // is only counted.
                            if (PrimaryRecord != null && PrimaryRecord.Attributes.Count>0)
                            {
                                results = new List<Entity>();
                                string Email = string.Empty;
                                // Email collects a text of the matching fields, used only in a
                                // merge failure message.
                                CompareData(ref results, lst, PrimaryRecord,ref Email);
                                if (results.Count != 0)
                                {
                                    // The update content holds only values the primary lacks, as
                                    // built by CheckValues.
                                    Entity secondaryRecord = CheckValues(lst, PrimaryRecord);
                                    
                                    if (!PrimaryRecord.Id.Equals(secondaryRecord.Id))
                                    {
                                        // When the primary has no statecode, primaryStateCode
                                        // keeps its earlier value, starting from -1.
                                        if (PrimaryRecord.Attributes.Contains("statecode")) primaryStateCode = ((OptionSetValue)PrimaryRecord.Attributes["statecode"]).Value;
                                        // A primary that is not active is dropped from the carried
                                        // list and the row is skipped; the in-memory primary
                                        // itself is kept.
                                        if (!primaryStateCode.Equals(0)) { _PrevPageRecords = new List<MergeModel>(); continue;}
                                        sb.Append(string.Format("sucessfully saved primary record count :{0}" + Environment.NewLine, MergeResponse));
                                        sb.Append(string.Format("Primary : {0}Secondary : {1}" + Environment.NewLine, PrimaryRecord.Id, secondaryRecord.Id));
                                        MergerecordsHelper(PrimaryRecord.Id, secondaryRecord,ref x,service, Email);
                                        _MergeCount = x;
                                        _MergeStatus = string.Format("{0} records Merged.", x);
                                        sb.Append(string.Format("{0} records Merged.", x));
                                    }
                                }
                                else{
                                    // A non-matching row becomes the new primary and replaces the
                                    // carried one.
                                    _PrevPageRecords = new List<MergeModel>();
                                    FetchXMLResults(lst);
                                    PrimaryRecord = lst;
                                }
                            }
                            MergeResponse++;
                        }
                    }
                }
                }
            }
                catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> e)
                {

                    // A service fault reaching here is logged and not rethrown, so the rest of the
                    // page is abandoned while Execute still reports success. Merge faults are
                    // handled inside MergerecordsHelper and do not arrive here.
                    string errorMessage = "There is an error while executing..";
                    if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                    _logger.Error(errorMessage);
                    
                }
                catch (System.TimeoutException e)
                {
                    string errorMessage = "Time out error.";
                    if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                    throw new Exception(errorMessage);
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    string errorMessage = "Communication error.";
                    if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                    throw new Exception(errorMessage);
                }
                catch (Exception e)
                {
                    string errorMessage = "There is an error while executing..";
                    if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                    _logger.Error(errorMessage);
                    throw new Exception(errorMessage);
                }
        }

        /// <summary>
        /// Runs the same primary walk as FetchforPrimary without merging, and counts rows that
        /// match their primary. It does not look at statecode and does not reset the carried
        /// primary on page 1, but it does replace _PrevPageRecords as primaries change. Example
        /// with email checked: A, B and C share an email and D has another, giving 2 with D left as
        /// the carried primary.
        /// </summary>
        int GetDublicateCount(List<Entity> list)
        {
            int MergeResponse = 0;          
            List<Entity> results = null;
            Entity PrimaryRecord = null;
            int RecordCount = 0;

            if (_PrevPageRecords != null && _PrevPageRecords.Count > 0) PrimaryRecord = MergeAttributeMapping(_PrevPageRecords[0]);
            else
                MergeResponse++;

            // The list comes from CallRetreivemultiple, which never returns null.
            foreach (Entity lst in list)
            {
                // The chosen primary itself is not counted as a duplicate.
                if (MergeResponse.Equals(1) && !(_PrevPageRecords.Count > 0)) { 
                    PrimaryRecord = lst; 
                    FetchXMLResults(lst);
                    MergeResponse++;
                    continue;
                }

                if (MergeResponse.Equals(0) && PrimaryRecord != null)
                {
                    if (PrimaryRecord.Id == lst.Id)
                    {
                        MergeResponse++;
                        continue;
                    }
                }
                if (PrimaryRecord != null && PrimaryRecord.Attributes.Count > 0)
                {
                    results = new List<Entity>();

                    CompareData(ref results, lst, PrimaryRecord);

                    if (results.Count != 0)
                    {
                        RecordCount++;
                    }
                    else
                    {
                        _PrevPageRecords = new List<MergeModel>();
                        FetchXMLResults(lst);
                        PrimaryRecord = lst;
                    }
                }

                MergeResponse++;
            }
            return RecordCount;
        }

        /// <summary>
        /// Adds lst to results when it matches the primary on the checked criteria. A field counts
        /// as similar only when both values are non-empty and equal after lowercasing. The branch
        /// cascade then takes the first group whose flags are all checked and requires a match on
        /// every field of that group. With no flag checked, nothing is added.
        /// </summary>
        void CompareData(ref List<Entity> results, Entity lst, Entity PrimaryRecord, ref string Email)
        {
            #region Nullcheck
            try
            {
                string lstFirstName = (lst.Contains(EntityHelper.fn_First_Name)) ? lst[EntityHelper.fn_First_Name].ToString() : "";
                string lstLastName = (lst.Contains(EntityHelper.fn_Last_Name)) ? lst[EntityHelper.fn_Last_Name].ToString() : "";
                string lstEmail = (lst.Contains(EntityHelper.fn_Email)) ? lst[EntityHelper.fn_Email].ToString() : "";
                string lstAccountName = (lst.Contains(EntityHelper.fn_AccountName)) ? lst[EntityHelper.fn_AccountName].ToString() : "";
                string lstCompanyName = (lst.Contains(EntityHelper.fn_CompanyName)) ? lst[EntityHelper.fn_CompanyName].ToString() : "";

                // Account name falls back to company name, and the same is done for the primary
                // below.
                if (lstAccountName == "" && lstCompanyName != "")
                {
                    lstAccountName = lstCompanyName;
                }

                string PrimaryEmail = (PrimaryRecord.Contains(EntityHelper.fn_Email)) ? PrimaryRecord[EntityHelper.fn_Email].ToString() : "";

                string PrimaryFirstName = (PrimaryRecord.Contains(EntityHelper.fn_First_Name)) ? PrimaryRecord[EntityHelper.fn_First_Name].ToString() : "";

                string PrimaryLastName = (PrimaryRecord.Contains(EntityHelper.fn_Last_Name)) ? PrimaryRecord[EntityHelper.fn_Last_Name].ToString() : "";

                string PrimaryAccountName = (PrimaryRecord.Contains(EntityHelper.fn_AccountName)) ? PrimaryRecord[EntityHelper.fn_AccountName].ToString() : "";
                string PrimaryCompanyName = (PrimaryRecord.Contains(EntityHelper.fn_CompanyName)) ? PrimaryRecord[EntityHelper.fn_CompanyName].ToString() : "";

                if (PrimaryAccountName == "" && PrimaryCompanyName != "")
                {
                    PrimaryAccountName = PrimaryCompanyName;
                }
                #endregion

                bool isEmailSimlar = false;
                bool isFirstNameSimlar = false;
                bool isLastNameSimlar = false;
                bool isAccouuntSimlar = false;

                //#Parent_Account
                if (lst.LogicalName == "contact")
                {
                    // For contacts, the name of a parent customer that is an account replaces the
                    // account name. That name may be null, and the empty check further down then
                    // skips the comparison.
                    if (lst.Contains(EntityHelper.fn_Parent_Customer))
                    {
                        var lstparentcoustmer = (EntityReference)lst[EntityHelper.fn_Parent_Customer];
                        if (lstparentcoustmer.LogicalName == "account")
                            lstAccountName = lstparentcoustmer.Name;
                    }
                    if (PrimaryRecord.Contains(EntityHelper.fn_Parent_Customer))
                    {
                        var parentcoustmer = (EntityReference)PrimaryRecord[EntityHelper.fn_Parent_Customer];
                        if (parentcoustmer.LogicalName == "account")
                            PrimaryAccountName = parentcoustmer.Name;
                    }
                }
                

                //user selected email option

                if (IsEmailChecked && !string.IsNullOrEmpty(lstEmail))
                {
                    if (!string.IsNullOrWhiteSpace(PrimaryEmail))
                    {
                        // Lowercasing both sides makes the ordinal comparison ignore case, so
                        // "Anna" and "ANNA" match.
                        int cp = string.CompareOrdinal(lstEmail.ToLower(), PrimaryEmail.ToLower());
                        if (cp == 0)
                        {
                            isEmailSimlar = true;
                            // The matched value goes into the text that MergerecordsHelper puts in
                            // its failure message.
                            Email = Email + string.Format(" , Email Is The Same : '{0}' ", lstEmail.ToLower());
                        }
                    }
                }



                //check user selected firstname option

                if (IsFirstNameChecked && !string.IsNullOrEmpty(lstFirstName))
                {
                    if (!string.IsNullOrWhiteSpace(PrimaryFirstName))
                    {
                        int cp = string.CompareOrdinal(lstFirstName.ToLower(), PrimaryFirstName.ToLower());
                        if (cp == 0)
                        {
                            isFirstNameSimlar = true;
                            Email = Email + string.Format(" , FirstName Is The Same : '{0}' ", lstFirstName.ToLower());
                        }
                    }
                }


                //check user selected lastname option

                if (IsLastNameChecked && !string.IsNullOrEmpty(lstLastName))
                {
                    if (!string.IsNullOrWhiteSpace(PrimaryLastName))
                    {
                        int cp = string.CompareOrdinal(lstLastName.ToLower(), PrimaryLastName.ToLower());
                        if (cp == 0)
                        {
                            isLastNameSimlar = true;
                            Email = Email + string.Format(" , LastName Is The Same : '{0}' ", lstLastName.ToLower());
                        }
                    }
                }



                //check parent account option

                if (IsAccountNameChecked && !string.IsNullOrEmpty(lstAccountName))
                {
                    if (!string.IsNullOrWhiteSpace(PrimaryAccountName))
                    {
                        int cp = string.CompareOrdinal(lstAccountName.ToLower(), PrimaryAccountName.ToLower());
                        if (cp == 0)
                        {
                            isAccouuntSimlar = true;
                            Email = Email + string.Format(" , AccountName Is The Same : '{0}' ", lstAccountName.ToLower());
                        }
                    }
                }

                //all value selected

                if (IsEmailChecked && IsFirstNameChecked && IsLastNameChecked && IsAccountNameChecked)
                {
                    // The four-flag group is tested first, so wider selections are decided before
                    // the narrower groups below.
                    if (isEmailSimlar && isLastNameSimlar && isFirstNameSimlar && isAccouuntSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                //Email, firstname & lastname selections.
                if (IsEmailChecked && IsFirstNameChecked && IsLastNameChecked)
                {
                    if (isEmailSimlar && isFirstNameSimlar && isLastNameSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                //email, firstname & account nmae selections.
                if (IsEmailChecked && IsFirstNameChecked && IsAccountNameChecked)
                {
                    if (isEmailSimlar && isFirstNameSimlar && isAccouuntSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                if (IsEmailChecked && IsLastNameChecked && IsAccountNameChecked)
                {
                    if (isEmailSimlar && isLastNameSimlar && isAccouuntSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                if (IsFirstNameChecked && IsLastNameChecked && IsAccountNameChecked)
                {
                    if (isFirstNameSimlar && isLastNameSimlar && isAccouuntSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                if (IsEmailChecked && IsFirstNameChecked)
                {
                    if (isEmailSimlar && isFirstNameSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                if (IsEmailChecked && IsLastNameChecked)
                {
                    if (isEmailSimlar && isLastNameSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }
                if (IsEmailChecked && IsAccountNameChecked)
                {
                    if (isEmailSimlar && isAccouuntSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                if (IsFirstNameChecked && IsLastNameChecked)
                {
                    if (isFirstNameSimlar && isLastNameSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                if (IsLastNameChecked && IsAccountNameChecked)
                {
                    if (isLastNameSimlar && isAccouuntSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

                if (IsEmailChecked)
                {
                    if (isEmailSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }
                if (IsFirstNameChecked)
                {
                    if (isFirstNameSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }
                if (IsLastNameChecked)
                {
                    if (isLastNameSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }
                if (IsAccountNameChecked)
                {
                    if (isAccouuntSimlar)
                        if (!results.Contains(lst))
                            results.Add(lst);
                    return;
                }

            }
            catch (Exception e)
            {
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }

        }

        /// <summary>
        /// Same comparison without collecting the matched-field text; GetDublicateCount uses this
        /// overload.
        /// </summary>
        void CompareData(ref List<Entity> results, Entity lst, Entity PrimaryRecord)
        {
            #region Nullcheck
            string lstFirstName = (lst.Contains(EntityHelper.fn_First_Name)) ? lst[EntityHelper.fn_First_Name].ToString() : "";
            string lstLastName = (lst.Contains(EntityHelper.fn_Last_Name)) ? lst[EntityHelper.fn_Last_Name].ToString() : "";
            string lstEmail = (lst.Contains(EntityHelper.fn_Email)) ? lst[EntityHelper.fn_Email].ToString() : "";
            string lstAccountName = (lst.Contains(EntityHelper.fn_AccountName)) ? lst[EntityHelper.fn_AccountName].ToString() : "";
            string lstCompanyName = (lst.Contains(EntityHelper.fn_CompanyName)) ? lst[EntityHelper.fn_CompanyName].ToString() : "";

            if (lstAccountName == "" && lstCompanyName != "")
            {
                lstAccountName = lstCompanyName;
            }
            string PrimaryEmail = (PrimaryRecord.Contains(EntityHelper.fn_Email)) ? PrimaryRecord[EntityHelper.fn_Email].ToString() : "";

            string PrimaryFirstName = (PrimaryRecord.Contains(EntityHelper.fn_First_Name)) ? PrimaryRecord[EntityHelper.fn_First_Name].ToString() : "";

            string PrimaryLastName = (PrimaryRecord.Contains(EntityHelper.fn_Last_Name)) ? PrimaryRecord[EntityHelper.fn_Last_Name].ToString() : "";

            string PrimaryAccountName = (PrimaryRecord.Contains(EntityHelper.fn_AccountName)) ? PrimaryRecord[EntityHelper.fn_AccountName].ToString() : "";
            string PrimaryCompanyName = (PrimaryRecord.Contains(EntityHelper.fn_CompanyName)) ? PrimaryRecord[EntityHelper.fn_CompanyName].ToString() : "";

            if (PrimaryAccountName == "" && PrimaryCompanyName != "")
            {
                PrimaryAccountName = PrimaryCompanyName;
            }
            #endregion

            bool isEmailSimlar = false;
            bool isFirstNameSimlar = false;
            bool isLastNameSimlar = false;
            bool isAccouuntSimlar = false;

            //#Parent_Account
            if (lst.LogicalName == "contact")
            {
            	if (lst.Contains(EntityHelper.fn_Parent_Customer))
                {
                    var lstparentcoustmer = (EntityReference)lst[EntityHelper.fn_Parent_Customer];
                    if (lstparentcoustmer.LogicalName == "account")
                        lstAccountName = lstparentcoustmer.Name;
                }
            	if (PrimaryRecord.Contains(EntityHelper.fn_Parent_Customer))
                {
                    var parentcoustmer = (EntityReference)PrimaryRecord[EntityHelper.fn_Parent_Customer];
                    if (parentcoustmer.LogicalName == "account")
                        PrimaryAccountName = parentcoustmer.Name;
                }
            }

            //user selected email option

            if (IsEmailChecked && !string.IsNullOrEmpty(lstEmail))
            {
                if (!string.IsNullOrWhiteSpace(PrimaryEmail))
                {
                    int cp = string.CompareOrdinal(lstEmail.ToLower(), PrimaryEmail.ToLower());
                    if (cp == 0) { 
                        isEmailSimlar = true;
                    }
                }
            }

            //check user selected firstname option

            if (IsFirstNameChecked && !string.IsNullOrEmpty(lstFirstName))
            {
                if (!string.IsNullOrWhiteSpace(PrimaryFirstName))
                {
                    int cp = string.CompareOrdinal(lstFirstName.ToLower(), PrimaryFirstName.ToLower());
                    if (cp == 0) { 
                        isFirstNameSimlar = true;
                    }
                }
            }

            //check user selected lastname option

            if (IsLastNameChecked && !string.IsNullOrEmpty(lstLastName))
            {
                if (!string.IsNullOrWhiteSpace(PrimaryLastName))
                {
                    int cp = string.CompareOrdinal(lstLastName.ToLower(), PrimaryLastName.ToLower());
                    if (cp == 0) {
                        isLastNameSimlar = true;
                    }
                }
            }

            //check parent account option

            if (IsAccountNameChecked && !string.IsNullOrEmpty(lstAccountName))
            {
                if (!string.IsNullOrWhiteSpace(PrimaryAccountName))
                {
                    int cp = string.CompareOrdinal(lstAccountName.ToLower(), PrimaryAccountName.ToLower());
                    if (cp == 0) { 
                        isAccouuntSimlar = true;
                    }
                }
            }

            //all value selected

            if (IsEmailChecked && IsFirstNameChecked && IsLastNameChecked && IsAccountNameChecked)
            {
                if (isEmailSimlar && isLastNameSimlar && isFirstNameSimlar && isAccouuntSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }


            //Email, firstname & lastname selections.
            if (IsEmailChecked && IsFirstNameChecked && IsLastNameChecked)
            {
                if (isEmailSimlar && isFirstNameSimlar && isLastNameSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }

            //email, firstname & account nmae selections.
            if (IsEmailChecked && IsFirstNameChecked && IsAccountNameChecked)
            {
                if (isEmailSimlar && isFirstNameSimlar && isAccouuntSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }

            if (IsEmailChecked && IsLastNameChecked && IsAccountNameChecked)
            {
                if (isEmailSimlar && isLastNameSimlar && isAccouuntSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }

            if (IsFirstNameChecked && IsLastNameChecked && IsAccountNameChecked)
            {
                if (isFirstNameSimlar && isLastNameSimlar && isAccouuntSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }

            if (IsEmailChecked && IsFirstNameChecked)
            {
                if (isEmailSimlar && isFirstNameSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }

            if (IsEmailChecked && IsLastNameChecked)
            {
                if (isEmailSimlar && isLastNameSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }
            if (IsEmailChecked && IsAccountNameChecked)
            {
                if (isEmailSimlar && isAccouuntSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }

            if (IsFirstNameChecked && IsLastNameChecked)
            {
                if (isFirstNameSimlar && isLastNameSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }

            if (IsLastNameChecked && IsAccountNameChecked)
            {
                if (isLastNameSimlar && isAccouuntSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }

            if (IsEmailChecked)
            {
                if (isEmailSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }
            if (IsFirstNameChecked)
            {
                if (isFirstNameSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }
            if (IsLastNameChecked)
            {
                if (isLastNameSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }
            if (IsAccountNameChecked)
            {
                if (isAccouuntSimlar)
                    if (!results.Contains(lst))
                        results.Add(lst);
                return;
            }
        }

        /// <summary>
        /// Adds a statecode condition of 0 where the query has no accepted statecode condition, and
        /// reports whether the result filters on state. A query without any filter gets a new
        /// and-filter with that condition on each entity. Otherwise each filter with children is
        /// scanned for a statecode condition, with separate rules for filters that hold a nested
        /// filter and those that do not. The rewritten query is written back through ref whenever
        /// no exception occurs, even when false is returned.
        /// </summary>
        bool ValidateExpression(ref string FetchXml)
        {
            bool isAddConditionExp = false;
            bool isConditionStart = false;

            try
            {
                XDocument docFetch = XDocument.Parse(FetchXml);
                if (docFetch.Descendants("filter").Any())
                {
                    foreach (XElement val in docFetch.Descendants("filter"))
                    {
                        if (val.HasElements)
                        {
                            if (val.Element("filter") != null)
                            {
                                XElement Expvalue = val.Element("filter");
                                foreach (XElement exp in Expvalue.Descendants("condition"))
                                {
                                    if (Expvalue != null)
                                    {
                                        if (Expvalue.Attribute("attribute") != null && Expvalue.Attribute("value") != null)
                                        {
                                            var name = exp.Attribute("attribute").Value;
                                            var value = exp.Attribute("value").Value;
                                            var @operator = exp.Attribute("operator").Value;

                                            // Once a statecode condition is seen through a nested
                                            // filter, nothing is appended later, even if its
                                            // operator and value are not accepted, and the method
                                            // can then return false.
                                            if (name.Equals("statecode"))
                                            {
                                                if ((@operator == "" && value.Equals("0")) || (@operator == "ne" && value.Equals("")))
                                                    isAddConditionExp = true;
                                                isConditionStart = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                foreach (XElement exp in val.Descendants("condition"))
                                {
                                    if (exp != null)
                                    {
                                        if (exp.Attribute("attribute") != null && exp.Attribute("value") != null)
                                        {
                                            var name = exp.Attribute("attribute").Value;
                                            var value = exp.Attribute("value").Value;
                                            var @operator = exp.Attribute("operator").Value;
                                            // In a flat filter an accepted condition sets the
                                            // result. Any other statecode condition leaves the
                                            // appending step below to run.
                                            if (name.Equals("statecode"))
                                            {
                                                if ((@operator == "eq" && value.Equals("0")) || (@operator == "ne" && value.Equals("")))
                                                    isAddConditionExp = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // When no top-level condition tests statecode, the active-records condition is
                    // appended to every filter under every entity, including linked entities and
                    // nested filters. An "or" filter is wrapped in an "and" filter with the
                    // condition instead, as a condition inside it would only widen it.
                    if (!isConditionStart && !isAddConditionExp)
                    {
                        foreach (XElement entity in docFetch.Descendants("entity"))
                        {
                            foreach (XElement filter in entity.Descendants("filter").ToList())
                            {
                                XElement condition = new XElement("condition");
                                condition.Add(new XAttribute("attribute", "statecode"));
                                condition.Add(new XAttribute("operator", "eq"));
                                condition.Add(new XAttribute("value", "0"));
                                if ((string)filter.Attribute("type") == "or") filter.ReplaceWith(new XElement("filter", new XAttribute("type", "and"), filter, condition));
                                else filter.Add(condition);
                                isAddConditionExp = true;
                            }
                        }
                    }
                }
                else
                {
                    // Without filters, every entity element gets its own and-filter, and the
                    // result is true when at least one entity exists.
                    foreach (XElement entity in docFetch.Descendants("entity"))
                    {
                        XElement filter = new XElement("filter");
                        filter.Add(new XAttribute("type", "and"));
                        XElement condition = new XElement("condition");
                        condition.Add(new XAttribute("attribute", "statecode"));
                        condition.Add(new XAttribute("operator", "eq"));
                        condition.Add(new XAttribute("value", "0"));
                        filter.Add(condition);
                        entity.Add(filter);
                        isAddConditionExp = true;
                    }
                }
                // Double quotes are turned into single quotes so that later string replacements
                // written with single quotes match. Single quotes in values are escaped first.
                FetchXml = docFetch.ToString().Replace("'", "&apos;").Replace('"', '\'');
            }
            catch (Exception ex)
            {
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(ex.Message)) errorMessage = errorMessage + ex.Message;
                throw new Exception(errorMessage);
            }
            return isAddConditionExp;

        }

        /// <summary>
        /// Builds the update content for a merge from the secondary row: its id and logical name,
        /// plus each non-null attribute that the primary lacks or holds as null. Values the primary
        /// already has are never copied, so the primary's data wins. Example: a primary with email
        /// and no phone, and a secondary with both, give content holding phone only.
        /// </summary>
        Entity CheckValues(Entity lst, Entity PrimaryRecord)
        {
            Entity crmRecord = new Entity();

            crmRecord.Id = lst.Id;
            crmRecord.LogicalName = lst.LogicalName;

            if (crmRecord.Attributes == null) crmRecord.Attributes = new AttributeCollection();

            foreach (KeyValuePair<string, object> att in lst.Attributes)
            {
                var currentAtt = att;
                var PrimaryAtt = PrimaryRecord.Attributes.Where(x => x.Key == currentAtt.Key).ToList();
                if (PrimaryAtt.Count == 0)
                {
                    if (att.Value != null)
                    {
                        if (att.Value.GetType().Equals(typeof(EntityReference)))
                        {
                            EntityReference er = (EntityReference)att.Value;
                            // References are copied into a new EntityReference that holds only Id
                            // and LogicalName.
                            KeyValuePair<String, Object> attribute = new KeyValuePair<String, Object>(att.Key, new EntityReference() { Id = er.Id, LogicalName = er.LogicalName });
                            // The Contains checks keep any key from being added twice.
                            if (!crmRecord.Attributes.Contains(att.Key)) crmRecord.Attributes.Add(attribute);
                        }
                        else
                        {
                            if (!crmRecord.Attributes.Contains(att.Key)) crmRecord.Attributes.Add(att);
                        }
                    }

                }
                else
                {
                    if (PrimaryAtt[0].Value == null)
                    {
                        if (att.Value != null) if (!crmRecord.Attributes.Contains(att.Key)) crmRecord.Attributes.Add(att);
                    }
                }

            }

            return crmRecord;
        }

        /// <summary>
        /// Merges the secondary into the primary with a MergeRequest of the secondary's type,
        /// sending CheckValues' content as UpdateContent and skipping parenting checks. A service
        /// fault is logged with the matched-field text and counted in _MergeErrorCount but not
        /// rethrown, so the walk continues with the next row. Other errors are rethrown.
        /// </summary>
        void MergerecordsHelper(Guid PrimaryRecordGuid, Entity MergeRecordCrm, ref int mergeCount, IOrganizationService service, string Email)
        {
            try
            {
                EntityReference target = new EntityReference();
                target.Id = PrimaryRecordGuid;
                target.LogicalName = MergeRecordCrm.LogicalName;
                MergeRequest msg = new MergeRequest();
                msg.Target = target;
                msg.UpdateContent = MergeRecordCrm;
                msg.SubordinateId = MergeRecordCrm.Id;
                msg.PerformParentingChecks = false;
                service.Execute(msg);
                // This increments the caller's counter, and the caller copies that into the
                // _MergeCount field.
                mergeCount++;
            }
            catch (System.ServiceModel.FaultException<Microsoft.Xrm.Sdk.OrganizationServiceFault> e)
            {
                string errorMessage = "Error in MergerecordsHelper.";
                if (!string.IsNullOrWhiteSpace(e.Message)) { 
                    errorMessage = errorMessage + Email + ",Error : " + e.Message;
                }
                _logger.Error(errorMessage);
                _MergeErrorCount++;
            }
            catch (System.TimeoutException e)
            {
                string errorMessage = "Time out error.";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                throw new Exception(errorMessage);
            }
            catch (System.ServiceModel.CommunicationException e)
            {
                string errorMessage = "Communication error.";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                throw new Exception(errorMessage);
            }
            catch (Exception e)
            {
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(e.Message)) errorMessage = errorMessage + e.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }

        }

        /// <summary>
        /// Picks 21 rows per page when the client URL ends with Contact in any letter case, and 10
        /// otherwise. A blank URL leaves the size unchanged.
        /// </summary>
        void SetBachSize(string ClientUrl)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(ClientUrl))
                {
                    if (ClientUrl.EndsWith("Contact", StringComparison.InvariantCultureIgnoreCase)) _BatchSize = 21;
                    else
                        _BatchSize = 10;
                }
            }
            catch (Exception ex) { 
                string errorMessage = "There is an error while executing..";
                if (!string.IsNullOrWhiteSpace(ex.Message)) errorMessage = errorMessage + ex.Message;
                _logger.Error(errorMessage);
                throw new Exception(errorMessage);
            }
        }

        #region "EntityRecord"

        /// <summary>
        /// Lists the active system views of the requested entity into ViewList, sorted by name. The
        /// type code is 1 unless the entity is contact (2) or the third name tested (4). Views
        /// whose trimmed name contains test in any letter case are left out, for example "My Test
        /// View".
        /// </summary>
        void GetSaveAsRules(string entityName, IOrganizationService service)
        {
            int objectTypeCode = 1;
            if (entityName == "contact") objectTypeCode = 2;
            else if (entityName == "") objectTypeCode = 4;

            // queryEntityName starts empty, so the SystemViewsHelper entity name is always used.
            string queryEntityName = "";
            if (string.IsNullOrEmpty(queryEntityName))
            {
                queryEntityName = SystemViewsHelper.EntityName;
            }

            QueryExpression qe = new QueryExpression
            {
                EntityName = queryEntityName,
                Criteria =
                {
                    Conditions =
                    {
                        new ConditionExpression
                        {
                            AttributeName = SystemViewsHelper.fn_Query_Type,
                            Operator = ConditionOperator.Equal,
                            Values = { 0 }
                        },
                        new ConditionExpression
                        {
                            AttributeName = SystemViewsHelper.fn_Returned_Type_Code,
                            Operator = ConditionOperator.Equal,
                            Values = { objectTypeCode }
                        },
                        new ConditionExpression
                        {
                            AttributeName = SystemViewsHelper.fn_State_Code,
                            Operator = ConditionOperator.Equal,
                            Values = { 0 }
                        }                        
                    }
                }

            };

            qe.ColumnSet = new ColumnSet
            {
                Columns = {SystemViewsHelper.fn_Name,SystemViewsHelper.fn_Query_Type,SystemViewsHelper.fn_Fetch_XML,SystemViewsHelper.fn_Returned_Type_Code}
            };


            qe.Orders.Add(new OrderExpression
            {
                AttributeName = SystemViewsHelper.fn_Name,
                OrderType = OrderType.Ascending
            });

            EntityCollection ec = service.RetrieveMultiple(qe);

            // ViewList is created only when views come back; otherwise it keeps its earlier value.
            if(ec!=null&&ec.Entities!=null&&ec.Entities.Count>0)
            {
                ViewList = new List<SystemViewsRecord>();
                foreach (Entity e in ec.Entities)
                {
                    var res = new SystemViewsRecord();
                    res.Primary_Id = e.Id;

                    res.Name = UtilityFunction.GetAttributeValue(e.GetAttributeValue<Object>(SystemViewsHelper.fn_Name),
                                                                 SystemViewsHelper.fn_Name, e);
                    res.Fetch_XML = UtilityFunction.GetAttributeValue(e.GetAttributeValue<Object>(SystemViewsHelper.fn_Fetch_XML),
                                                                       SystemViewsHelper.fn_Fetch_XML, e);
                    res.Query_Type = UtilityFunction.GetAttributeValue(e.GetAttributeValue<Object>(SystemViewsHelper.fn_Query_Type)
                                                                          , SystemViewsHelper.fn_Query_Type, e);
                    
                    // The name is lowercased and trimmed before the test, so the check ignores
                    // case and surrounding spaces.
                    if(!res.Name.ToLower().Trim().Contains("test"))
                        ViewList.Add(res);
                }
            }
        }
        #endregion

        #endregion
    }
}
