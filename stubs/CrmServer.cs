// Stand-in for the CRM 4.0 server: keeps records in memory and carries out the requests that the plug-in sends.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.Sdk.Query;
using Microsoft.Crm.SdkTypeProxy;

namespace Stubs
{
    public class CrmServer : ICrmService
    {
        private readonly List<DynamicEntity> _records = new List<DynamicEntity>();

        /// <summary>
        /// Stores a record, as the server does at the end of a Create.
        /// </summary>
        public void Create(DynamicEntity entity)
        {
            _records.Add(entity);
        }

        public Response Execute(Request request)
        {
            if (request is RetrieveMultipleRequest retrieve)
            {
                BusinessEntityCollection found = new BusinessEntityCollection();
                // The stored objects themselves are returned and the column set is ignored,
                // whereas the real web service returns copies holding the requested columns.
                found.BusinessEntities.AddRange(_records.Where(r => r.Name == retrieve.Query.EntityName && Matches(r, retrieve.Query.Criteria)));
                return new RetrieveMultipleResponse { BusinessEntityCollection = found };
            }

            // Any request except these two fails this cast, whereas the real service handles many
            // more.
            DynamicEntity target = ((UpdateRequest)request).Target.Entity;
            Guid id = KeyOf(target);
            DynamicEntity stored = _records.Single(r => r.Name == target.Name && KeyOf(r) == id);
            foreach (KeyValuePair<string, object> property in target.Properties)
            {
                stored.Properties[property.Key] = property.Value;
            }
            return new Response();
        }

        public void Dispose() { }

        private static bool Matches(DynamicEntity record, FilterExpression filter)
        {
            Func<ConditionExpression, bool> met = c => record.Properties.Contains(c.AttributeName) && Equals(record.Properties[c.AttributeName], c.Values[0]);
            return filter.FilterOperator == LogicalOperator.And ? filter.Conditions.All(met) : filter.Conditions.Any(met);
        }

        private static Guid KeyOf(DynamicEntity record)
        {
            return record.Properties.Values.OfType<Key>().Select(k => k.Value).FirstOrDefault();
        }
    }

    /// <summary>
    /// Stand-in for the context that CRM 4.0 hands a plug-in on Create.
    /// </summary>
    public class PluginContext : IPluginExecutionContext
    {
        private readonly CrmServer _server;

        public PluginContext(CrmServer server, DynamicEntity target)
        {
            _server = server;
            InputParameters.Properties.Add(ParameterName.Target, target);
        }

        public PropertyBag InputParameters { get; } = new PropertyBag();

        public ICrmService CreateCrmService(bool useCurrentUser)
        {
            return _server;
        }
    }
}
