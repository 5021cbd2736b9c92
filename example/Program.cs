// Plays the CRM 4.0 server's part of a Create: runs the plug-in on each new record, then saves the record.
using System;
using System.Linq;
using Magnetism.Crm4.Addons;
using Microsoft.Crm.Sdk;
using Stubs;

// Three arguments are the minimum (entity, property, last number). With exactly three, only the
// settings are stored and the unchanged last number is printed.
if (args.Length < 3)
{
    Console.WriteLine("usage: dotnet run --project example -- <entity> <property> <last number> <record>...");
    Console.WriteLine("  each record is an entity name, or entity=N for a record whose property is already N");
    return;
}

string property = args[1];
CrmServer server = new CrmServer();
// The third argument is the last number already used, and int.Parse throws on text that is not a
// number. The entity and property names are then written into the settings record by field name.
DynamicEntity settings = new IncrementalNumbering { Id = Guid.NewGuid(), CurrentPosition = int.Parse(args[2]) }.ToDynamic();
settings.Properties[IncrementalNumbering.Fields.EntityName] = args[0];
settings.Properties[IncrementalNumbering.Fields.PropertyName] = property;
server.Create(settings);

// Splitting "account=500" gives ["account", "500"], a record whose property is already 500.
// Splitting "account" gives one part, a record with no number.
foreach (string[] parts in args.Skip(3).Select(a => a.Split('=')))
{
    DynamicEntity record = new DynamicEntity(parts[0]);
    if (parts.Length > 1)
    {
        record.Properties.Add(new CrmNumberProperty(property, new CrmNumber(int.Parse(parts[1]))));
    }
    // The plug-in gets the record before the server stores it, so any number it adds to the record
    // is saved along with it.
    new IncrementalNumberingPlugin().Execute(new PluginContext(server, record));
    server.Create(record);
    Console.WriteLine(record.Properties.Contains(property)
        ? $"{record.Name}: {property} = {(record.Properties[property] as CrmNumber).Value}"
        : $"{record.Name}: no number");
}

Console.WriteLine($"stored last number: {IncrementalNumbering.GetSettings(server, args[0]).CurrentPosition}");
