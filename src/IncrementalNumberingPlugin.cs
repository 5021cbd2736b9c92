/*
 * Plugin that writes the next number into a configured property of the entity being processed.
 * Execute acts only when the Target input is a DynamicEntity. It loads that entity's settings, and
 * if the target lacks the property, it adds CurrentPosition plus one and stores that value as the
 * new counter. The constructors ignore their configuration.
 */
using System;
using System.Linq;
using Microsoft.Crm.Sdk;

namespace Magnetism.Crm4.Addons
{
    /// <summary>
    /// Generates incremental numbers and stores the result in the specfied property
    /// </summary>
    public class IncrementalNumberingPlugin : IPlugin
    {
        private static object _sync = new object();

        public IncrementalNumberingPlugin() { }

        public IncrementalNumberingPlugin(string config, string secureConfig) { }

        public void Execute(IPluginExecutionContext context)
        {
            if (context.InputParameters.Properties.Contains(ParameterName.Target) &&
                context.InputParameters.Properties[ParameterName.Target] is DynamicEntity)
            {
                DynamicEntity entity = context.InputParameters.Properties[ParameterName.Target] as DynamicEntity;
                // The static lock is shared by every instance in this process, so two executions
                // here cannot read the same counter before either saves it.
                lock (_sync)
                {
                    using (ICrmService service = context.CreateCrmService(true))
                    {
                        IncrementalNumbering settings = IncrementalNumbering.GetSettings(service, entity.Name);

                        // Nothing happens without settings, and a value already supplied by the
                        // caller is kept without advancing the counter.
                        if (settings != null && !entity.Properties.Contains(settings.PropertyName))
                        {
                            // For example, a counter of 41 gives 42 on the entity and 42 as the
                            // saved position.
                            int next = settings.CurrentPosition + 1;

                            CrmNumberProperty incNumber = new CrmNumberProperty(settings.PropertyName, new CrmNumber(next));
                            entity.Properties.Add(incNumber); // Plugins registered in PreOperation mode can change data.

                            settings.Increment(service, next);
                        }
                    }
                }
            }
        }
    }
}
