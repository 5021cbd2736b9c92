/*
 * Checks the numbering plug-in against the in-memory CrmServer. Each test stores a settings record
 * for an entity, naming new_number and a last number. It then runs the plug-in on a new record and
 * reads both the record's number and the last number kept in the settings. Create here only runs
 * the plug-in and never stores the record, so the server holds nothing but settings records.
 */
using System;
using Magnetism.Crm4.Addons;
using Microsoft.Crm.Sdk;
using Stubs;
using Xunit;

public class IncrementalNumberingPluginTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test starts with an empty server
    /// and no sequences carry over.
    /// </summary>
    private readonly CrmServer _server = new CrmServer();

    private void AddSequence(string entityName, int last)
    {
        DynamicEntity settings = new IncrementalNumbering { Id = Guid.NewGuid(), CurrentPosition = last }.ToDynamic();
        settings.Properties[IncrementalNumbering.Fields.EntityName] = entityName;
        settings.Properties[IncrementalNumbering.Fields.PropertyName] = "new_number";
        _server.Create(settings);
    }

    private DynamicEntity Create(DynamicEntity record)
    {
        new IncrementalNumberingPlugin().Execute(new PluginContext(_server, record));
        return record;
    }

    private int? NumberOf(DynamicEntity record)
    {
        return record.Properties.Contains("new_number") ? (record.Properties["new_number"] as CrmNumber).Value : null;
    }

    private int StoredLast(string entityName)
    {
        return IncrementalNumbering.GetSettings(_server, entityName).CurrentPosition;
    }

    [Fact]
    public void NumbersNewRecordsFromTheirEntitysSequence()
    {
        AddSequence("account", 41);
        AddSequence("contact", 7);

        // 41 + 1 gives 42, and the second call reads the stored 42 to give 43. The contact
        // sequence stays at 7 because only account records were created.
        Assert.Equal(42, NumberOf(Create(new DynamicEntity("account"))));
        Assert.Equal(43, NumberOf(Create(new DynamicEntity("account"))));
        Assert.Equal(43, StoredLast("account"));
        Assert.Equal(7, StoredLast("contact"));
    }

    [Fact]
    public void KeepsANumberTheCallerSet()
    {
        AddSequence("account", 41);
        DynamicEntity record = new DynamicEntity("account");
        record.Properties.Add(new CrmNumberProperty("new_number", new CrmNumber(500)));

        Assert.Equal(500, NumberOf(Create(record)));
        Assert.Equal(41, StoredLast("account"));
    }

    [Fact]
    public void LeavesAnEntityWithNoSequenceUntouched()
    {
        AddSequence("account", 41);

        Assert.Empty(Create(new DynamicEntity("contact")).Properties);
        Assert.Equal(41, StoredLast("account"));
    }
}
