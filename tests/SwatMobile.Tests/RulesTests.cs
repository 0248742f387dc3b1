/*
 * Tests the rules under the screens one at a time on the per-test device: a visit's text formats,
 * to-do conversion, repository storage, search, soft deletion and cleanup, the helpers, and the
 * connector's errors; repository tests call InitDb first.
 */
using SwatMobile.Droid;
using SwatMobile.Droid.Repos;
using Xunit;

namespace SwatMobile.Tests;

/// <summary>
/// The rules under the jobs: the visit model, the helpers, the repository and the connector.
/// </summary>
public class RulesTests : AppTest
{
    /// <summary>
    /// Minutes are written with two digits (90 gives 1h30); reading adds the minutes to hours times
    /// 60 without capping them, so "0h90" is 90, and other text throws FormatException.
    /// </summary>
    [Fact]
    public void DurationStringReadsAndWritesHoursAndMinutes()
    {
        var inter = new Inter { Duration = 90 };
        Assert.Equal("1h30", inter.DurationString);
        inter.DurationString = "2h05";
        Assert.Equal(125, inter.Duration);
        inter.DurationString = "0h90";
        Assert.Equal(90, inter.Duration);
        Assert.Throws<FormatException>(() => inter.DurationString = "deux heures");
    }

    /// <summary>
    /// The setters change only the time, on the same day: 31 hours and 75 minutes clamp to 23:59
    /// with the seconds dropped, while -4 and a non-number both give 0; the string pads minutes, so
    /// 9 and 5 read 9h05.
    /// </summary>
    [Fact]
    public void ArrivalTimeIsClampedAndFormatted()
    {
        var inter = new Inter { StartTime = new DateTime(2026, 3, 2, 10, 20, 33) };
        inter.ArrivalTimeHours = "31";
        inter.ArrivalTimeMinutes = "75";
        Assert.Equal(new DateTime(2026, 3, 2, 23, 59, 0), inter.StartTime);
        inter.ArrivalTimeHours = "-4";
        inter.ArrivalTimeMinutes = "midi";
        Assert.Equal(new DateTime(2026, 3, 2, 0, 0, 0), inter.StartTime);
        inter.ArrivalTimeHours = "9";
        inter.ArrivalTimeMinutes = "5";
        Assert.Equal("9h05", inter.ArrivalTimeString);
    }

    /// <summary>
    /// Only the calendar day counts: a minute before today's midnight is Past, 23:00 today is
    /// Today, and tomorrow's midnight is Future.
    /// </summary>
    [Fact]
    public void TimeSituationComparesDays()
    {
        Assert.Equal(TimeSituation.Past, new Inter { StartTime = DateTime.Today.AddMinutes(-1) }.TimeSituation);
        Assert.Equal(TimeSituation.Today, new Inter { StartTime = DateTime.Today.AddHours(23) }.TimeSituation);
        Assert.Equal(TimeSituation.Future, new Inter { StartTime = DateTime.Today.AddDays(1) }.TimeSituation);
    }

    /// <summary>
    /// Conversion splits at line breaks and trims each line, and CRLF endings or blank lines do not
    /// break the match; the comparison ignores case and trailing spaces but not an added duration.
    /// No text and no tasks match, and null text gives an empty array, not null.
    /// </summary>
    [Fact]
    public void TodoTasksAreComparedWithAndTurnedIntoTasks()
    {
        var inter = new Inter();
        Assert.True(inter.TodoTasksIsTasks());
        inter.TodoTasks = "Vérifier la pompe\n Purger ";
        Assert.False(inter.TodoTasksIsTasks());

        inter.TodoTasksToTasks();
        Assert.Equal(new[] { "Vérifier la pompe", "Purger" }, inter.Tasks.Select(t => t.Desc));
        Assert.True(inter.TodoTasksIsTasks());

        inter.Tasks[0].Desc = "VÉRIFIER la pompe ";
        Assert.True(inter.TodoTasksIsTasks());
        inter.Tasks[1].AdditionalDuration = 15;
        Assert.False(inter.TodoTasksIsTasks());

        inter.TodoTasks = "Purger\r\n\r\nRégler\r\n";
        inter.TodoTasksToTasks();
        Assert.True(inter.TodoTasksIsTasks());

        inter.TodoTasks = null;
        inter.TodoTasksToTasks();
        Assert.Empty(inter.Tasks);
    }

    /// <summary>
    /// InterAddNew returns the row id and sets a non-empty UID; the tasks, material lines and Bon
    /// come back with their values after the row is read again.
    /// </summary>
    [Fact]
    public async Task JsonColumnsRoundTripThroughSqlite()
    {
        DatasRepo.InitDb();
        var id = await DatasRepo.InterAddNew(new Inter
        {
            StartTime = DateTime.Today,
            Tasks = new[] { new InterTask { Desc = "Purger", AdditionalDuration = 10 } },
            Materiel = new[] { new MaterielLine { Qte = 2, Label = "Joint" } },
            Bon = new BonInter { Interlocuteur = "M. Martin", EmailClient = "martin@example.org" },
        });

        var read = await DatasRepo.InterById(id);
        Assert.NotEqual(Guid.Empty, read.UID);
        Assert.Equal(("Purger", 10), (read.Tasks.Single().Desc, read.Tasks.Single().AdditionalDuration));
        Assert.Equal((2, "Joint"), (read.Materiel.Single().Qte, read.Materiel.Single().Label));
        Assert.Equal("martin@example.org", read.Bon.EmailClient);
    }

    /// <summary>
    /// The "BP 45" line and the blank line go, and "CEDEX 5" is cut from the end of the city line.
    /// </summary>
    [Fact]
    public void AddressCleanDropsPostalBoxesAndBlankLines()
    {
        Assert.Equal("ZI des Pins\n12 rue du Port\n13000 Marseille",
            "ZI des Pins\nBP 45\n\n12 rue du Port\n13000 Marseille CEDEX 5".AddressClean());
    }

    /// <summary>
    /// Reading accepts both cases and writing gives lower case; an odd last digit is dropped ("abc"
    /// gives 0xab), and non-hex text throws.
    /// </summary>
    [Fact]
    public void HexConvertsBothWays()
    {
        Assert.Equal(new byte[] { 0x0a, 0xff, 0x10 }, "0aFF10".Hex2Bin());
        Assert.Equal("0aff10", new byte[] { 0x0a, 0xff, 0x10 }.Bin2Hex());
        Assert.Equal(new byte[] { 0xab }, "abc".Hex2Bin());
        Assert.Throws<FormatException>(() => "zz".Hex2Bin());
    }

    /// <summary>
    /// Matching ignores case and looks inside the name and the third and fourth constructor values
    /// ("MARTIN" finds C0001 by its name and C0002 by its second alias), but the id must match
    /// whole, so "c000" finds nothing.
    /// </summary>
    [Fact]
    public async Task CustomerSearchMatchesNameAliasesAndId()
    {
        DatasRepo.InitDb();
        await DatasRepo.CustomerAccountAddNew(new CustomerAccount("C0001", "Boulangerie Martin", "Fournil", "", "Lyon", "Paul"));
        await DatasRepo.CustomerAccountAddNew(new CustomerAccount("C0002", "Garage du Centre", "", "Auto Martinez", "Nîmes", "Léa"));
        await DatasRepo.CustomerAccountAddNew(new CustomerAccount("C0003", "Hôtel Bellevue", "", "", "Annecy", "Paul"));

        Assert.Equal(new[] { "C0001", "C0002" }, (await DatasRepo.CustomerAccountSearch("MARTIN")).Select(c => c.Id));
        Assert.Equal(new[] { "C0001" }, (await DatasRepo.CustomerAccountSearch("fournil")).Select(c => c.Id));
        Assert.Equal(new[] { "C0003" }, (await DatasRepo.CustomerAccountSearch("c0003")).Select(c => c.Id));
        Assert.Empty(await DatasRepo.CustomerAccountSearch("c000"));
        Assert.Equal(3, await DatasRepo.CustomerCount());
    }

    /// <summary>
    /// before is read ahead of the insert so the visit counts as changed since then. Deletion is
    /// soft: InterGetAll hides the row, InterCount still counts it, and it comes back as dirty with
    /// Deleted equal to Timestamp.
    /// </summary>
    [Fact]
    public async Task SoftDeletedVisitIsHiddenButStillDirty()
    {
        DatasRepo.InitDb();
        var before = DateTime.Now.Ticks;
        var id = await DatasRepo.InterAddNew(new Inter { StartTime = DateTime.Today, Subject = "Entretien" });
        var inter = await DatasRepo.InterById(id);

        await DatasRepo.InterDelete(inter);

        Assert.Empty(await DatasRepo.InterGetAll());
        Assert.Equal(1, await DatasRepo.InterCount());
        var dirty = Assert.Single(await DatasRepo.InterGetDirty(before));
        Assert.Equal(dirty.Timestamp, dirty.Deleted);
    }

    [Fact]
    public async Task InterSaveFillsTodoTasksOnlyWhenEmpty()
    {
        DatasRepo.InitDb();
        var id = await DatasRepo.InterAddNew(new Inter { StartTime = DateTime.Today });
        var inter = await DatasRepo.InterById(id);
        inter.Tasks = new[] { new InterTask { Desc = " Purger " }, new InterTask(), new InterTask { Desc = "Régler" } };

        await DatasRepo.InterSave(inter);
        Assert.Equal("Purger\r\nRégler", (await DatasRepo.InterById(id)).TodoTasks);

        inter.Tasks = new[] { new InterTask { Desc = "Autre" } };
        await DatasRepo.InterSave(inter);
        Assert.Equal("Purger\r\nRégler", (await DatasRepo.InterById(id)).TodoTasks);
    }

    /// <summary>
    /// The first three keep their 18-day-old Timestamp (added with false); the fourth is stamped at
    /// insert. With the last sync 17 days back, only "ancienne" goes: "récente" is within 15 days,
    /// the 16-day one started after the sync, and the fourth changed after it. With no sync time,
    /// only "récente" stays.
    /// </summary>
    [Fact]
    public async Task CleanOldIntersKeepsVisitsNewerThanFifteenDaysOrTheLastSync()
    {
        DatasRepo.InitDb();
        var synced = DateTime.Now.AddDays(-18).Ticks;
        await DatasRepo.InterAddNew(new Inter { StartTime = DateTime.Now.AddDays(-20), Subject = "ancienne", Timestamp = synced }, false);
        await DatasRepo.InterAddNew(new Inter { StartTime = DateTime.Now.AddDays(-10), Subject = "récente", Timestamp = synced }, false);
        await DatasRepo.InterAddNew(new Inter { StartTime = DateTime.Now.AddDays(-16), Subject = "après la synchro", Timestamp = synced }, false);
        await DatasRepo.InterAddNew(new Inter { StartTime = DateTime.Now.AddDays(-20), Subject = "modifiée depuis" });
        WriteSession(DateTime.Now.AddDays(-17).Ticks);

        await SyncSession.cleanOldInters();
        Assert.Equal(new[] { "modifiée depuis", "après la synchro", "récente" }, (await DatasRepo.InterGetAll()).Select(i => i.Subject));

        WriteSession(null);
        await SyncSession.cleanOldInters();
        Assert.Equal(new[] { "récente" }, (await DatasRepo.InterGetAll()).Select(i => i.Subject));
    }

    /// <summary>
    /// A refusal keeps the server's error text, and EnsureResponseSuccess throws it prefixed with
    /// "[403] "; a path the server does not map gives 404 with the reason phrase "Not Found" as the
    /// error.
    /// </summary>
    [Fact]
    public async Task ConnectorKeepsTheServersErrorText()
    {
        StartServer();
        var refused = await new Connector(ServerUrl).Register(new Connector.RegistrationRequest { user = "jdupont", password = "faux", device_serial = "X1" });
        Assert.Equal(403, refused.statusCode);
        var ex = Assert.Throws<Exception>(refused.EnsureResponseSuccess);
        Assert.Equal("[403] " + refused.error, ex.Message);
        Assert.False(string.IsNullOrEmpty(refused.error));

        var missing = await new Connector(ServerUrl + "/nulle-part/").Register(new Connector.RegistrationRequest());
        Assert.Equal((404, "Not Found"), (missing.statusCode, missing.error));
    }
}
