/*
 * Holds the names and data shapes used to work with records through Microsoft.Xrm.Sdk.
 * EntityHelper and SystemViewsHelper supply entity, field and FetchXML names. EntityRecord and
 * SystemViewsRecord hold typed fields. MergeModel, EntRefrence and KeyValuePairs form a
 * DataContract version of a record in which values become strings. UtilityFunction turns one
 * attribute value into display text and prefers the entity's formatted value. Some names come from
 * literals and others from a numbered lookup in namespace A, which also holds a 32-bit FNV-1a
 * string hash.
 */
#pragma warning disable CS1591

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace TelriNia.Xrm.Common.PowerMergeExtension
{
	
	
	public class EntityHelper
	{
		
		public EntityHelper()
		{
		}
		
		/// <summary>
		/// Each lookup-backed getter passes a fixed index, and equal indexes give equal names:
		/// fn_AccountName and SystemViewsHelper.fn_Name share 1970, and both fn_State_Code getters
		/// share 2105.
		/// </summary>
		public static string EntityName
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(2028);
			}
		}
		
		public static string Primary_Id
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(12664);
			}
		}
		
		public static string fn_First_Name
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(9189);
			}
		}
		
		public static string fn_Last_Name
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(9208);
			}
		}
		
		public static string fn_Email
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(9162);
			}
		}
		
		public static string fn_AccountName
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(1970);
			}
		}
		
		public static string fn_CompanyName
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(9225);
			}
		}
		
		public static string fn_ParentAccountName
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(12683);
			}
		}
		
		public static string fn_Parent_Customer
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(11344);
			}
		}
		
		public static string fn_State_Code
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(2105);
			}
		}
		
		/// <summary>
		/// The getters from here on return fixed FetchXML vocabulary. The element names are entity,
		/// attribute, filter and condition. The attribute names are operator, value, type and
		/// alias. There is also the aggregate count and the operators eq and ne.
		/// </summary>
		public static string Entity
		{
			get
			{
				return "entity";
			}
		}
		
		public static string FetchAttribute
		{
			get
			{
				return "attribute";
			}
		}
		
		/// <summary>
		/// Returns the same text as FetchAttribute, so the two are interchangeable.
		/// </summary>
		public static string Attribute
		{
			get
			{
				return "attribute";
			}
		}
		
		public static string Filter
		{
			get
			{
				return "filter";
			}
		}
		
		public static string FetchCondition
		{
			get
			{
				return "condition";
			}
		}
		
		public static string Value
		{
			get
			{
				return "value";
			}
		}
		
		public static string Operator
		{
			get
			{
				return "operator";
			}
		}
		
		public static string Type
		{
			get
			{
				return "type";
			}
		}
		
		public static string And
		{
			get
			{
				return "and";
			}
		}
		
		public static string Alias
		{
			get
			{
				return "alias";
			}
		}
		
		public static string Count
		{
			get
			{
				return "count";
			}
		}
		
		public static string Operator_Equal
		{
			get
			{
				return "eq";
			}
		}
		
		public static string Operator_NotEqual
		{
			get
			{
				return "ne";
			}
		}
		
		public static string Operator_false
		{
			get
			{
				return "0";
			}
		}
		
		public static string fn_0
		{
			get
			{
				return "0";
			}
		}
		
		public static string fn_1
		{
			get
			{
				return "1";
			}
		}
		
		public static string EntityAccount
		{
			get
			{
				return "account";
			}
		}
		
		/// <summary>
		/// This name and the next are kept hidden by the code, so they stand blank.
		/// </summary>
		public static string EntityLead
		{
			get
			{
				return "";
			}
		}
		
		public static string fn_Contact_Person_Custom
		{
			get
			{
				return "";
			}
		}
	}
	
	/// <summary>
	/// One record in SDK types: scalar fields are strings, Parent_Customer is an EntityReference,
	/// and further attributes are name/value pairs whose values keep their SDK types.
	/// </summary>
	public class EntityRecord
	{
		
		public EntityRecord()
		{
		}
		
		public System.Guid Primary_Id { get; set; }
		
		public string First_Name { get; set; }
		
		public string Last_Name { get; set; }
		
		public string Email { get; set; }
		
		public string AccountName { get; set; }
		
		public string CompanyName { get; set; }
		
		public string State_Code { get; set; }
		
		public EntityReference Parent_Customer { get; set; }
		
		public List<KeyValuePair<string, object>> attributeCollection { get; set; }
	}
	
	/// <summary>
	/// attributetype is nullable, so null stands for an attribute with no known type code.
	/// </summary>
	public class AttributeMetaInfo
	{
		
		public AttributeMetaInfo()
		{
		}
		
		public string attributename { get; set; }
		
		public AttributeTypeCode? attributetype { get; set; }
	}
	
	/// <summary>
	/// Serializable counterpart of EntityRecord. Only [DataMember] properties are serialized.
	/// References become EntRefrence with a string Id, extra attributes become KeyValuePairs, and
	/// EntityName names the entity the data belongs to.
	/// </summary>
	[DataContract]
	public class MergeModel
	{
		
		public MergeModel()
		{
		}
		
		[DataMember]
		public System.Guid Primary_Id { get; set; }
		
		[DataMember]
		public string First_Name { get; set; }
		
		[DataMember]
		public string Last_Name { get; set; }
		
		[DataMember]
		public string Email { get; set; }
		
		[DataMember]
		public string CompanyName { get; set; }
		
		[DataMember]
		public string AccountName { get; set; }
		
		[DataMember]
		public string State_Code { get; set; }
		
		[DataMember]
		public EntRefrence Parent_Customer { get; set; }
		
		[DataMember]
		public string EntityName { get; set; }
		
		[DataMember]
		public List<KeyValuePairs> attributeCollection { get; set; }
	}
	
	/// <summary>
	/// Id is text rather than a Guid, so it has to be parsed to rebuild an SDK EntityReference.
	/// </summary>
	[DataContract]
	public class EntRefrence
	{
		
		public EntRefrence()
		{
		}
		
		[DataMember]
		public string Id { get; set; }
		
		[DataMember]
		public string LogicalName { get; set; }
	}
	
	/// <summary>
	/// Value and Type are both strings, so each value travels as text with a separate type label.
	/// EntityRefrence can carry a record reference.
	/// </summary>
	[DataContract]
	public class KeyValuePairs
	{
		
		public KeyValuePairs()
		{
		}
		
		[DataMember]
		public string Key { get; set; }
		
		[DataMember]
		public string Value { get; set; }
		
		[DataMember]
		public string Type { get; set; }
		
		[DataMember]
		public EntRefrence EntityRefrence { get; set; }
	}
	
	/// <summary>
	/// Follows the same pattern as EntityHelper for a second entity: every getter resolves its name
	/// through the numbered lookup.
	/// </summary>
	public class SystemViewsHelper
	{
		
		public SystemViewsHelper()
		{
		}
		
		public static string EntityName
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(12724);
			}
		}
		
		public static string Primary_Id
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(12745);
			}
		}
		
		public static string fn_Fetch_XML
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(12770);
			}
		}
		
		public static string fn_Name
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(1970);
			}
		}
		
		public static string fn_Query_Type
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(12787);
			}
		}
		
		public static string fn_Returned_Type_Code
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(12806);
			}
		}
		
		public static string fn_State_Code
		{
			get
			{
				return A.cecc4fa0bef9f2a62b25bee2254ca9d71.ca471aeaf9a67114c926e40b7329babea(2105);
			}
		}
	}
	
	/// <summary>
	/// Holds one row of that entity, with Query_Type kept as a string.
	/// </summary>
	public class SystemViewsRecord
	{
		
		public SystemViewsRecord()
		{
		}
		
		public System.Guid Primary_Id { get; set; }
		
		public string Name { get; set; }
		
		public string Fetch_XML { get; set; }
		
		public string Query_Type { get; set; }
	}
	
	public class UtilityFunction
	{
		
		public UtilityFunction()
		{
		}
		
		/// <summary>
		/// Returns display text for an attribute value, or null when the value is null. Formatted
		/// text from the entity wins, except for Money and int, which use their raw value so
		/// numbers are not returned in formatted form. Throws if pobjEntity is null and the value
		/// is neither Money nor int.
		/// </summary>
		public static string GetAttributeValue(object pobjAttributeValue, string pstrAttributeName, Entity pobjEntity)
		{
			string strReturnStringValue = null;
			if (pobjAttributeValue != null)
			{
				Type pobjValueType = pobjAttributeValue.GetType();
				if (pobjValueType != typeof(Money))
				{
					if (pobjValueType != typeof(int))
					{
						// When no key matches, FirstOrDefault on a KeyValuePair returns a default
						// pair whose Value is null. IsNullOrWhiteSpace treats that null as
						// missing, and it ignores blank formatted text too.
						KeyValuePair<string, string> formattedRecord = pobjEntity.FormattedValues.Where(formattedValue => formattedValue.Key == pstrAttributeName).FirstOrDefault();
						if (!string.IsNullOrWhiteSpace(formattedRecord.Value))
						{
							strReturnStringValue = formattedRecord.Value;
						}
					}
				}
				// This point is reached when there is no usable formatted text. Example: an
				// OptionSetValue of 1 with no formatted entry yields "1". If the formatted entry
				// were "Active", the block above would already have set "Active".
				if (strReturnStringValue == null)
				{
					// Primitives, strings, DateTime and decimal have a TypeCode other than Object,
					// so they are converted here using the current culture. Other objects go on to
					// the type checks below.
					if (Convert.GetTypeCode(pobjAttributeValue) != TypeCode.Object)
					{
						strReturnStringValue = Convert.ToString(pobjAttributeValue);
					}
					else if (pobjValueType == typeof(EntityReference))
					{
						// Uses the reference's Name, which can be null when the reference carries
						// only an id.
						strReturnStringValue = ((EntityReference)pobjAttributeValue).Name;
					}
					else if (pobjValueType == typeof(Money))
					{
						// Money reports TypeCode Object, so it arrives here and yields its decimal
						// amount; for example, 12.50m gives "12.50" under an en-US culture.
						strReturnStringValue = Convert.ToString(((Money)pobjAttributeValue).Value);
					}
					else if (pobjValueType == typeof(OptionSetValue))
					{
						strReturnStringValue = Convert.ToString(((OptionSetValue)pobjAttributeValue).Value);
					}
					else if (pobjValueType == typeof(AliasedValue))
					{
						// Unwraps the aliased column's inner value and formats it with that
						// value's own ToString.
						strReturnStringValue = ((AliasedValue)pobjAttributeValue).Value.ToString();
					}
					else if (pobjValueType == typeof(int))
					{
						strReturnStringValue = Convert.ToString((int)pobjAttributeValue);
					}
					else
					{
						strReturnStringValue = pobjAttributeValue.ToString();
					}
				}
			}
			return strReturnStringValue;
		}
	}
}

namespace A
{
	
	/// <summary>
	/// Lookup of the names that the code keeps hidden. The string table is not part of this
	/// source, so every lookup fails with the index it was asked for.
	/// </summary>
	internal sealed class cecc4fa0bef9f2a62b25bee2254ca9d71
	{
		
		internal static string ca471aeaf9a67114c926e40b7329babea(int index)
		{
			throw new global::System.NotSupportedException(string.Format("Hidden string {0} is not part of this source.", index));
		}
	}
	
	internal sealed class StringHash
	{
		
		#region Statics
		
		/// <summary>
		/// Computes the 32-bit FNV-1a hash over the UTF-16 chars of text and returns 0 for null.
		/// </summary>
		[global::System.Diagnostics.DebuggerStepThroughAttribute()]
		internal static uint Compute(string text)
		{
			uint h = default(uint);
			if ((text != null))
			{
				// FNV offset basis; an empty string returns this value, 2166136261, unchanged.
				h = 2166136261u;
				for (int i = 0; (i < text.Length); i = (i + 1))
				{
					// XORs each whole 16-bit char into the hash, then multiplies by the FNV prime,
					// wrapping modulo 2^32 when unchecked. Example: "a" (0x61) gives 0x811C9DC5 ^
					// 0x61 = 0x811C9DA4, and multiplying by 16777619 gives 0xE40C292C.
					h = ((text[i] ^ h) * 16777619u);
				}
			}
			return h;
		}
		#endregion
	}
}
