/*
 * Keeps a CRM settings record that links an entity logical name to a target property name and a
 * last-used counter. GetSettings queries those records by entity name and builds an instance from
 * the first match, or returns null when none exist. Increment changes the counter in memory and
 * then writes it back with an update built by ToDynamic, so callers get settings from GetSettings
 * before incrementing.
 */
using System;
using System.Linq;
using Microsoft.Crm.Sdk;
using Microsoft.Crm.SdkTypeProxy;
using Microsoft.Crm.Sdk.Query;

namespace Magnetism.Crm4.Addons
{
    public class IncrementalNumbering
    {
        public const string SchemaName = "mag_incrementalnumbering";

        public IncrementalNumbering() { }

        public IncrementalNumbering(DynamicEntity entity)
        {
            // The as-casts yield null when the value is not a Key or CrmNumber, so .Value then
            // throws; the record must hold all four attributes with these types.
            Id = (entity.Properties[Fields.Id] as Key).Value;
            EntityName = entity.Properties[Fields.EntityName].ToString();
            PropertyName = entity.Properties[Fields.PropertyName].ToString();
            CurrentPosition = (entity.Properties[Fields.CurrentPosition] as CrmNumber).Value;
        }

        /// <summary>
        /// Guid of the entity
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// LogicalName of the entities to apply this setting
        /// </summary>
        public string EntityName { get; set; }

        /// <summary>
        /// LogicalName of the property to store the incremental number
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Last used number
        /// </summary>
        public int CurrentPosition { get; set; }

        public class Fields
        {
            public const string Id = "mag_incrementalnumberingid";
            public const string EntityName = "mag_entity_schema_name";
            public const string PropertyName = "mag_property_schema_name";
            public const string CurrentPosition = "mag_current_position";
        }

        /// <summary>
        /// Set the current number and store it in CRM
        /// </summary>
        public void Increment(ICrmService service, int next)
        {
            // The in-memory counter is set before the update runs, so it keeps the new value even
            // if Execute throws.
            CurrentPosition = next;

            UpdateRequest req = new UpdateRequest();
            TargetUpdateDynamic target = new TargetUpdateDynamic();
            // ToDynamic carries only the id and the counter, so the update leaves the entity and
            // property name attributes on the record unchanged.
            target.Entity = ToDynamic();
            req.Target = target;

            service.Execute(req);
        }

        /// <summary>
        /// Selects settings from CRM using the specified entity schema name
        /// </summary>
        public static IncrementalNumbering GetSettings(ICrmService service, string entityName)
        {
            IncrementalNumbering result = null;
            QueryExpression query = new QueryExpression();
            query.EntityName = IncrementalNumbering.SchemaName;
            // All columns are fetched because the constructor reads all four attributes.
            query.ColumnSet = new AllColumns();
            query.Criteria = new FilterExpression();
            query.Criteria.FilterOperator = LogicalOperator.And;
            // Matches records whose entity-name attribute equals the given logical name exactly.
            ConditionExpression cond = new ConditionExpression()
                {
                    AttributeName = IncrementalNumbering.Fields.EntityName,
                    Operator = ConditionOperator.Equal,
                    Values = new object[] { entityName }
                };
            query.Criteria.AddCondition(cond);

            RetrieveMultipleRequest request = new RetrieveMultipleRequest();
            request.Query = query;
            request.ReturnDynamicEntities = true;

            RetrieveMultipleResponse response = service.Execute(request) as RetrieveMultipleResponse;
            BusinessEntityCollection entities = response.BusinessEntityCollection;

            // With several records for the same entity name, only the first returned is used, and
            // the query sets no ordering.
            if (entities.BusinessEntities.Count > 0)
            {
                result = new IncrementalNumbering(entities.BusinessEntities[0] as DynamicEntity);
            }

            return result;
        }

        /// <summary>
        /// Serialize object to a DynamicEntity
        /// </summary>
        public DynamicEntity ToDynamic()
        {
            // Only the key and the counter are added, which makes this entity suited to partial
            // updates rather than creates.
            DynamicEntity entity = new DynamicEntity(IncrementalNumbering.SchemaName);

            PropertyCollection props = new PropertyCollection();
            props.Add(new KeyProperty(IncrementalNumbering.Fields.Id, new Key(this.Id)));
            // For example, a CurrentPosition of 42 is sent as a CrmNumber of 42.
            props.Add(new CrmNumberProperty(IncrementalNumbering.Fields.CurrentPosition, new CrmNumber(this.CurrentPosition)));
            entity.Properties = props;

            return entity;
        }
    }
}
