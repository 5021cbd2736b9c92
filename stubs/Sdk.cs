// Stand-in for the CRM 4.0 SDK: only the types and members that the plug-in, its example and its tests call.
using System;
using System.Collections.Generic;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;

namespace Microsoft.Crm.Sdk
{
    public interface IPlugin
    {
        void Execute(IPluginExecutionContext context);
    }

    /// <summary>
    /// Only these two members are kept, whereas the real context also gives the message name,
    /// depth, output parameters and more.
    /// </summary>
    public interface IPluginExecutionContext
    {
        PropertyBag InputParameters { get; }

        ICrmService CreateCrmService(bool useCurrentUser);
    }

    public interface ICrmService : IDisposable
    {
        Response Execute(Request request);
    }

    public abstract class Request { }

    public class Response { }

    public static class ParameterName
    {
        public const string Target = "Target";
    }

    public class PropertyBag
    {
        public PropertyCollection Properties { get; } = new PropertyCollection();
    }

    /// <summary>
    /// Values by property name: a Key for a KeyProperty, a CrmNumber for a CrmNumberProperty, a string as itself.
    /// </summary>
    public class PropertyCollection : Dictionary<string, object>
    {
        public void Add(Property property)
        {
            Add(property.Name, property.Value);
        }

        public bool Contains(string name)
        {
            return ContainsKey(name);
        }
    }

    public abstract class Property
    {
        protected Property(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    public class KeyProperty : Property
    {
        public KeyProperty(string name, Key value) : base(name, value) { }
    }

    public class CrmNumberProperty : Property
    {
        public CrmNumberProperty(string name, CrmNumber value) : base(name, value) { }
    }

    public class Key
    {
        /// <summary>
        /// Value is fixed once built here, whereas the real Key also has a parameterless
        /// constructor and a settable Value.
        /// </summary>
        public Key(Guid value) { Value = value; }

        public Guid Value { get; }
    }

    public class CrmNumber
    {
        /// <summary>
        /// Likewise fixed once built, whereas the real CrmNumber also has a parameterless
        /// constructor and a settable Value.
        /// </summary>
        public CrmNumber(int value) { Value = value; }

        public int Value { get; }
    }

    public abstract class BusinessEntity { }

    public class DynamicEntity : BusinessEntity
    {
        public DynamicEntity(string name) { Name = name; }

        public string Name { get; }

        public PropertyCollection Properties { get; set; } = new PropertyCollection();
    }

    public class BusinessEntityCollection
    {
        public List<BusinessEntity> BusinessEntities { get; } = new List<BusinessEntity>();
    }
}

namespace Microsoft.Crm.Sdk.Query
{
    public enum LogicalOperator { And, Or }

    public enum ConditionOperator { Equal }

    public class AllColumns { }

    public class ConditionExpression
    {
        public string AttributeName { get; set; }

        public ConditionOperator Operator { get; set; }

        public object[] Values { get; set; }
    }

    public class FilterExpression
    {
        public LogicalOperator FilterOperator { get; set; }

        public List<ConditionExpression> Conditions { get; } = new List<ConditionExpression>();

        public void AddCondition(ConditionExpression condition)
        {
            Conditions.Add(condition);
        }
    }

    public class QueryExpression
    {
        public string EntityName { get; set; }

        public AllColumns ColumnSet { get; set; }

        public FilterExpression Criteria { get; set; }
    }
}

namespace Microsoft.Crm.SdkTypeProxy
{
    public class TargetUpdateDynamic
    {
        public DynamicEntity Entity { get; set; }
    }

    public class UpdateRequest : Request
    {
        public TargetUpdateDynamic Target { get; set; }
    }

    public class RetrieveMultipleRequest : Request
    {
        public QueryExpression Query { get; set; }

        public bool ReturnDynamicEntities { get; set; }
    }

    public class RetrieveMultipleResponse : Response
    {
        public BusinessEntityCollection BusinessEntityCollection { get; set; }
    }
}
