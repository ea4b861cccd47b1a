/*
 * Rewrites FetchXML query strings with LINQ to XML: each method parses the string, edits its
 * entity, attribute, filter and condition elements, and serializes the result back to a string.
 * AddPaggingInformation first passes the same string through CheckForActiveCondition, which strips
 * one filter and the attribute elements. It then removes every remaining filter, appends a
 * state-code attribute, the caller's attributes and one filter per checked option, and ensures a
 * state-code condition is present. CreateQueryForCount turns a query into an aggregate count by
 * clearing each entity's attributes and first filter and adding one aggregate attribute. The class
 * holds no fields, so all state travels in the strings, and the ref parameters hand rewritten XML
 * back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TelriNia.Xrm.Common.PowerMergeExtension;

namespace Power_Merge.Utilities
{
    /// <summary>
    /// Every public member is static and works only on the string it is given, so calls do not
    /// affect each other.
    /// </summary>
    public class XMLUtility
    {
        /// <summary>
        /// Adds the selected attributes, the match filters and the state condition to the fetch xml
        /// </summary>
        ///<param name="fetchXML">Fetch XML</param>
        ///<param name="entityname">Entity Name</param>
        /// <returns>Fetch Xml</returns>
        public static string AddPaggingInformation(string fetchXML, int pageNumber, int pageSize, string entityname, string cookie, bool IsEmailChecked, bool IsFirstNameChecked, bool IsLastNameChecked, bool IsAccountNameChecked, List<AttributeMetaInfo> attributes, int mergeOption)
        {
            // CheckForActiveCondition's flag is always false, so it is not read. The document is
            // parsed from the string that call rewrites. A parse failure here is thrown unwrapped
            // because it happens outside the try block.
            CheckForActiveCondition(ref fetchXML);
            // Parsing happens after CheckForActiveCondition because that call replaces fetchXML
            // with its own serialized output.
            XDocument document = XDocument.Parse(fetchXML);
            // XElement.Add throws InvalidOperationException if the root already carries a column
            // attribute, and that exception escapes unwrapped because it comes before the try
            // block.
            document.Root.Add(new XAttribute("column", "9"));

            try
            {
                // nameAttr keeps the name of the last entity that had XML attributes, so an entity
                // without any inherits the previous entity's name for the account-name choice
                // below.
                string nameAttr = "";
                bool isCondExists = false;
                bool isCondStateExists = false;

                if (document.Descendants("filter") != null)
                {
                    // Taking a list first lets each filter be removed without changing the
                    // sequence that is being walked; removing an outer filter also takes its
                    // nested filters out of the document.
                    var getFilters = document.Descendants("filter").ToList();
                    // if Filter present 
                    if (getFilters.Count > 0)
                    {
                        // iterate all filters and remove the fllters
                        foreach (var filter in getFilters)
                        {
                            filter.Remove();
                        }
                    }
                }                
               
                // get all entities
                foreach (var entity in document.Descendants(EntityHelper.Entity))
                {
                    // check for entity has attributes
                    if (entity.HasAttributes)
                        nameAttr = entity.Attribute("name").Value;
                    // Every fetch attribute element must carry a name attribute; a missing one
                    // makes .Value throw, and the catch block rewraps it.
                    foreach (var attirbuteNode in entity.Descendants(EntityHelper.FetchAttribute))
                    {
                        if (attirbuteNode.Attribute("name").Value == EntityHelper.fn_State_Code)
                        {
                            isCondStateExists = true;
                            break;
                        }
                    }
                    // The state-code attribute is added at most once, and only when no existing
                    // attribute element already names it.
                    if (!isCondStateExists)
                    {
                        var newFetchAttribute = new XElement(EntityHelper.FetchAttribute);
                        newFetchAttribute.Add(new XAttribute("name", EntityHelper.fn_State_Code));
                        entity.Add(newFetchAttribute);
                    }
                    // Each entry becomes its own attribute element, so duplicates in the list are
                    // written twice; a null list throws and is rewrapped by the catch block.
                    foreach (var attr in attributes)
                    {
                        var newFetchAttribute = new XElement(EntityHelper.FetchAttribute);
                        newFetchAttribute.Add(new XAttribute("name", attr.attributename));
                        entity.Add(newFetchAttribute);
                    }

                    // Email
                    if (IsEmailChecked)
                    {
                        // create a new filter and email attribute
                        var filter = new XElement("filter");
                        filter.Add(new XAttribute("isquickfindfields", false));
                        filter.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_Email));
                        entity.Add(filter);
                        isCondExists = true;
                    }

                    // first name
                    if (IsFirstNameChecked)
                    {
                        // create a new filter and first name attribute
                        var filter = new XElement("filter");
                        filter.Add(new XAttribute("isquickfindfields", false));
                        filter.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_First_Name));
                        entity.Add(filter);
                        isCondExists = true;
                    }

                    // Last Name
                    if (IsLastNameChecked)
                    {
                        // create a new filter and last name attribute
                        var filter = new XElement("filter");
                        filter.Add(new XAttribute("isquickfindfields", false));
                        filter.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_Last_Name));
                        entity.Add(filter);
                        isCondExists = true;
                    }

                    // Account Name
                    if (IsAccountNameChecked)
                    {
                        // create a new filter and account name attribute
                        var filter = new XElement("filter");
                        filter.Add(new XAttribute("isquickfindfields", false));
                        // The choice uses two different names: nameAttr comes from the XML entity,
                        // entityname from the caller. For example, a lead entity gets
                        // fn_CompanyName, and a non-lead entity gets fn_ParentAccountName when
                        // entityname equals EntityHelper.EntityAccount, otherwise fn_AccountName.
                        if (nameAttr == EntityHelper.EntityLead)
                        {
                            filter.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_CompanyName));
                        }
                        else
                        {
                            filter.Add(new XAttribute(EntityHelper.Attribute, entityname == EntityHelper.EntityAccount ? EntityHelper.fn_ParentAccountName : EntityHelper.fn_AccountName));
                        }
                        entity.Add(filter);
                        isCondExists = true;
                    }


                    // Merge Option to Add Filters                    
                    if (mergeOption > 0)
                    {                        
                        // mergeOption 1 writes isquickfindfields as true, while 2 or any higher
                        // value writes false; 0 or a negative value adds no filter at all.
                        bool value = false;
                        if (mergeOption == 1)
                        {
                            value = true;
                        }
                        var filter = new XElement("filter");
                        filter.Add(new XAttribute("isquickfindfields", value));
                        filter.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_Contact_Person_Custom));
                        entity.Add(filter);
                    }
                }

                // Every filter still present was created in the loop above and has no child
                // elements, so the scan below never finds a state-code condition and each such
                // filter gets one added. With no checkbox set and mergeOption of 0 or less, no
                // filter exists and the else branch builds one instead.
                if (document.Descendants(EntityHelper.Filter).Any())
                {
                    bool isStateCondExists = false;

                    foreach (var filter in document.Descendants(EntityHelper.Filter))
                    {
                        if (filter.HasElements)
                        {
                            // Only the first nested filter of each filter is searched, and only
                            // through its descendants; the break leaves just the inner loop, and
                            // the flag stays set for the rest of the walk.
                            if (filter.Element(EntityHelper.Filter) != null)
                            {
                                var innerFilters = filter.Element(EntityHelper.Filter);
                                foreach (var condEle in innerFilters.Descendants(EntityHelper.FetchCondition))
                                {
                                    if (condEle != null)
                                    {
                                        if (condEle.Attribute(EntityHelper.Attribute) != null && condEle.Attribute(EntityHelper.Value) != null)
                                        {
                                            var attributeName = condEle.Attribute(EntityHelper.Attribute).Value;
                                            if (attributeName.Equals(EntityHelper.fn_State_Code))
                                            {
                                                isStateCondExists = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (filter.Element(EntityHelper.FetchCondition) != null)
                            {
                                foreach (var condEle in filter.Descendants(EntityHelper.FetchCondition))
                                {
                                    if (condEle != null)
                                    {
                                        if (condEle.Attribute(EntityHelper.Attribute) != null && condEle.Attribute(EntityHelper.Value) != null)
                                        {
                                            var attributeName = condEle.Attribute(EntityHelper.Attribute).Value;
                                            if (attributeName.Equals(EntityHelper.fn_State_Code))
                                            {
                                                isStateCondExists = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (!isStateCondExists)
                    {
                        // The outer loop runs once per entity element, but the inner loop walks
                        // every filter in the whole document. With a single entity element, each
                        // filter receives exactly one state-code condition.
                        foreach (var entity in document.Descendants(EntityHelper.Entity))
                        {
                            foreach (var filter in document.Descendants(EntityHelper.Filter))
                            {
                                var updateFetchCond = new XElement(EntityHelper.FetchCondition);
                                updateFetchCond.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_State_Code));
                                updateFetchCond.Add(new XAttribute(EntityHelper.Operator, EntityHelper.Operator_Equal));
                                updateFetchCond.Add(new XAttribute(EntityHelper.Value, EntityHelper.Operator_false));
                                filter.Add(updateFetchCond);
                            }
                        }
                    }

                }
                else
                {
                    // Reached only when no filter exists. Each entity gets a new and-type filter
                    // holding just the state-code condition.
                    foreach (var entity in document.Descendants(EntityHelper.Entity))
                    {
                        var innerFilters = new XElement(EntityHelper.Filter);
                        innerFilters.Add(new XAttribute(EntityHelper.Type, EntityHelper.And));
                        var updateFetchCond = new XElement(EntityHelper.FetchCondition);
                        updateFetchCond.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_State_Code));
                        updateFetchCond.Add(new XAttribute(EntityHelper.Operator, EntityHelper.Operator_Equal));
                        updateFetchCond.Add(new XAttribute(EntityHelper.Value, EntityHelper.Operator_false));
                        innerFilters.Add(updateFetchCond);
                        entity.Add(innerFilters);
                    }
                }
            }
            catch (Exception ex)
            {
                // The original message is appended with no separator, and the new exception does
                // not keep the original as its inner exception, so the stack trace of the parse
                // error is lost.
                string errorMessage = "Error Occured while parsing Fetch XML";
                if (!string.IsNullOrWhiteSpace(ex.Message)) { errorMessage = errorMessage + ex.Message; }
                throw new Exception(errorMessage);
            }
            // Serializing and then swapping double quotes for single quotes leaves every attribute
            // value single-quoted in the returned string.
            return document.ToString().Replace('"', '\'');
        }
        /// <summary>
        /// Returns true when a state-code condition already compares equal to fn_0 or not-equal to
        /// fn_1, or when this method adds a condition itself. The rewritten XML is handed back
        /// through fetchXML.
        /// </summary>
        private bool CheckForConditionBasedOnParameters(ref string fetchXML)
        {
            bool isfetchCondAdded = false;
            bool isConditionExist = false;
            try
            {
                XDocument document = XDocument.Parse(fetchXML);
                if (document.Descendants(EntityHelper.Filter).Any())
                {
                    foreach (var filter in document.Descendants(EntityHelper.Filter))
                    {
                        if (filter.HasElements)
                        {
                            // Check for any inner filters
                            if (filter.Element(EntityHelper.Filter) != null)
                            {
                                var innerFilters = filter.Element(EntityHelper.Filter);
                                // Only the first nested filter is searched. isConditionExist is
                                // set only on this path, for any state-code condition whatever its
                                // operator and value, and it suppresses the additions further
                                // down.
                                foreach (var condExp in innerFilters.Descendants(EntityHelper.FetchCondition))
                                {
                                    if (innerFilters != null)
                                    {
                                        // On this path a condition counts only when its attribute,
                                        // value and operator attributes are all present.
                                        if (condExp.Attribute(EntityHelper.Attribute) != null && condExp.Attribute(EntityHelper.Value) != null && condExp.Attribute(EntityHelper.Operator) != null)
                                        {
                                            var attributeName = condExp.Attribute(EntityHelper.Attribute).Value;
                                            var attValue = condExp.Attribute(EntityHelper.Value).Value;
                                            var conditionOperator = condExp.Attribute(EntityHelper.Operator).Value;

                                            if (attributeName.Equals(EntityHelper.fn_State_Code))
                                            {
                                                if ((conditionOperator == EntityHelper.Operator_Equal && attValue.Equals(EntityHelper.fn_0)) ||
                                                    (conditionOperator == EntityHelper.Operator_NotEqual && attValue.Equals(EntityHelper.fn_1)))
                                                    isfetchCondAdded = true;
                                                isConditionExist = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This path does not check that the operator attribute exists. A
                                // state-code condition with attribute and value but no operator
                                // makes .Value throw, which is rewrapped below.
                                foreach (var condEle in filter.Descendants(EntityHelper.FetchCondition))
                                {
                                    if (condEle != null)
                                    {
                                        if (condEle.Attribute(EntityHelper.Attribute) != null && condEle.Attribute(EntityHelper.Value) != null)
                                        {
                                            var attributeName = condEle.Attribute(EntityHelper.Attribute).Value;
                                            var attributeValue = condEle.Attribute(EntityHelper.Value).Value;
                                            var conditionOperator = condEle.Attribute(EntityHelper.Operator).Value;

                                            if (attributeName.Equals(EntityHelper.fn_State_Code))
                                            {
                                                if ((conditionOperator == EntityHelper.Operator_Equal && attributeValue.Equals(EntityHelper.fn_0)) ||
                                                    (conditionOperator == EntityHelper.Operator_NotEqual && attributeValue.Equals(EntityHelper.fn_1)))
                                                    isfetchCondAdded = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Conditions are added only when no nested state-code condition was seen and
                    // no matching one was found. Each filter under each entity gets one, and the
                    // flag becomes true only if at least one filter received a condition.
                    if (!isConditionExist && !isfetchCondAdded)
                    {
                        foreach (var entity in document.Descendants(EntityHelper.Entity))
                        {
                            foreach (var filter in entity.Descendants(EntityHelper.Filter))
                            {
                                var updateFetchCond = new XElement(EntityHelper.FetchCondition);
                                updateFetchCond.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_State_Code));
                                updateFetchCond.Add(new XAttribute(EntityHelper.Operator, EntityHelper.Operator_Equal));
                                updateFetchCond.Add(new XAttribute(EntityHelper.Value, EntityHelper.Operator_false));
                                filter.Add(updateFetchCond);
                                isfetchCondAdded = true;
                            }
                        }
                    }
                }
                else
                {
                    // With no filter anywhere, each entity receives a new and-type filter
                    // containing only the state-code condition. The method returns true if the
                    // document has at least one entity element.
                    foreach (var entity in document.Descendants(EntityHelper.Entity))
                    {
                        var innerFilters = new XElement(EntityHelper.Filter);
                        innerFilters.Add(new XAttribute(EntityHelper.Type, EntityHelper.And));
                        var updateFetchCond = new XElement(EntityHelper.FetchCondition);
                        updateFetchCond.Add(new XAttribute(EntityHelper.Attribute, EntityHelper.fn_State_Code));
                        updateFetchCond.Add(new XAttribute(EntityHelper.Operator, EntityHelper.Operator_Equal));
                        updateFetchCond.Add(new XAttribute(EntityHelper.Value, EntityHelper.Operator_false));
                        innerFilters.Add(updateFetchCond);
                        entity.Add(innerFilters);
                        isfetchCondAdded = true;
                    }
                }
                // Apostrophes are escaped before double quotes become single quotes, so an
                // apostrophe inside a value cannot end the single-quoted attribute that holds it.
                fetchXML = document.ToString().Replace("'", "&apos;").Replace('"', '\'');
            }
            catch (Exception ex)
            {
                string errorMessage = "Error Occured while parsing XML";
                if (!string.IsNullOrWhiteSpace(ex.Message)) { errorMessage = errorMessage + ex.Message; }
                throw new Exception(errorMessage);
            }

            // Any exception raised while parsing or editing has already been rethrown with the
            // prefixed message, so reaching this line means fetchXML was rewritten.
            return isfetchCondAdded;
        }

        /// <summary>
        /// Removes the first filter and the attributes of the first entity that has a filter
        /// </summary>
        /// <param name="fetchXML"></param>
        /// <returns></returns>
        public static bool CheckForActiveCondition(ref string fetchXML)
        {
            // Nothing assigns isCondAdd after this line, so the method returns false in every
            // case.
            bool isCondAdd = false;

            XDocument document = XDocument.Parse(fetchXML);

            bool status = false;

            // For each entity, at most its first descendant filter is removed, and all of its
            // attribute elements are removed either way. The walk stops after the first entity
            // that had a filter. For example, with entities A (no filter) and B (two filters), A
            // loses its attributes, B loses its first filter and its attributes, and any entity
            // after B is left untouched.
            foreach (var entity in document.Descendants(EntityHelper.Entity))
            {
                foreach (var filterElement in entity.Descendants("filter"))
                {
                    // The break that follows stops enumeration right after the removal, so the
                    // removed element is never revisited.
                    filterElement.Remove();
                    status = true;
                    break;
                }

                // The Remove extension takes in the whole sequence before removing anything, so
                // every matching element is removed.
                entity.Descendants(EntityHelper.FetchAttribute).Remove();
                if (status)
                {
                    break;
                }
            }

            // ToString writes no XML declaration and keeps double quotes, which XDocument.Parse in
            // AddPaggingInformation accepts.
            fetchXML = document.ToString();

            return isCondAdd;
        }


        /// <summary>
        /// Create a query for Count
        /// </summary>
        ///<param name="entityName">Entity Name</param>
        ///<param name="fetchXML">Fetch XML</param>
        ///<param name="aggregate">Aggregate in string</param>
        /// <returns>Fetch Xml</returns>
        public static string CreateQueryForCount(string entityName, string fetchXML, string aggregate, string nolock)
        {
            // A malformed string throws from XDocument.Parse, and a root that already has an
            // aggregate or column attribute makes Add throw; this method catches neither.
            XDocument document = XDocument.Parse(fetchXML);

            document.Root.Add(new XAttribute("aggregate", aggregate));
            document.Root.Add(new XAttribute("column", nolock));

            // The alias is the caller's entity name followed by EntityHelper.Count and becomes the
            // name of the aggregate attribute added below.
            string alias = entityName + EntityHelper.Count;

            // remove the attributes and the first filter
            foreach (var entity in document.Descendants(EntityHelper.Entity))
            {
                entity.Descendants(EntityHelper.FetchAttribute).Remove();
                // Only the first filter of each entity is removed, so any later filters, and the
                // conditions in them, still restrict what is counted.
                foreach (var filter in entity.Descendants("filter"))
                {
                    filter.Remove();
                    break;
                }
            }

            // A second pass adds the aggregate attribute only after every entity has been cleared,
            // so the attribute removal above cannot touch the new elements.
            foreach (var entity in document.Descendants(EntityHelper.Entity))
            {
                // Each entity ends up with exactly one attribute element, whose alias and
                // aggregate attributes are both EntityHelper.Count.
                var newFetchAttribute = new XElement(EntityHelper.FetchAttribute);
                newFetchAttribute.Add(new XAttribute("name", alias));
                newFetchAttribute.Add(new XAttribute(EntityHelper.Alias, EntityHelper.Count));
                newFetchAttribute.Add(new XAttribute("aggregate", EntityHelper.Count));

                entity.Add(newFetchAttribute);
            }
            return document.ToString();
        }
    }
}
