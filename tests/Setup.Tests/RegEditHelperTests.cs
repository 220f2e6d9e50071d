/*
 * Checks how setup registry entries are written, recorded for uninstall and undone. Most tests
 * load setup XML through SetupInforTests.Load and call OnInitializing. OnFeatureInstalled then
 * writes the entries and records each in an InstalledXmlHelper, and DeleteReg undoes from that
 * recorded list alone. Each registry test clears the test key first and last, so runs start from
 * the same state.
 */
using System.Linq;
using Microsoft.Win32;
using Setup;
using Xunit;

public class RegEditHelperTests
{
    /// <summary>
    /// Every key the tests write lies under this one key, so a single DeleteSubKeyTree clears them.
    /// </summary>
    const string Root = @"HKEY_CURRENT_USER\Software\SetupTests";

    /// <summary>
    /// Exercises each behavior under a key that already exists. Add appends to a list, Create
    /// writes a value, and AddOrCreate on a missing value creates it. Read writes nothing,
    /// CreatePermanently makes a key that undo keeps, and a created subkey holds its own item.
    /// </summary>
    const string EntriesXml = @"<SetupInfor>
  <Param name='Root'>" + Root + @"</Param>
  <ProductEntries />
  <FeatureEntries>
    <Key name='$(Root)\Existing' behavior='Find'>
      <Item name='List' type='STRINGLIST' behavior='Add'><SubString>c</SubString></Item>
      <Item name='Created' type='STRING' behavior='Create'> new </Item>
      <Item name='Opt' type='STRINGLIST' behavior='AddOrCreate'><SubString>x</SubString></Item>
      <Item name='Skipped' type='STRING' behavior='Read'>r</Item>
      <Key name='Perm' behavior='CreatePermanently' />
      <Key name='New' behavior='Create'>
        <Item name='Inner' type='STRING' behavior='Create'>i</Item>
      </Key>
    </Key>
  </FeatureEntries>
  <ProductFile />
</SetupInfor>";

    [Fact]
    public void EntriesAreWrittenRecordedAndUndone()
    {
        // Passing false stops DeleteSubKeyTree from throwing when the key is absent.
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\SetupTests", false);
        // The existing list ends with a separator, and the added item is written the same way:
        // a;b; becomes a;b;c;.
        Registry.CurrentUser.CreateSubKey(@"Software\SetupTests\Existing").SetValue("List", "a;b;");
        var infor = SetupInforTests.Load(EntriesXml);
        infor.OnInitializing();
        var installedXml = new InstalledXmlHelper();
        // The records below are expected in AddinsReg.
        // RecordsAreSortedIntoProductAddinsAndComponents shows where records go when their path
        // matches other groups.
        installedXml.ParamDetails.AddinsReg = "SetupTestsAddin";

        infor.OnFeatureInstalled(ref installedXml);

        var existing = Registry.CurrentUser.OpenSubKey(@"Software\SetupTests\Existing");
        Assert.Equal("a;b;c;", existing.GetValue("List"));
        Assert.Equal("new", existing.GetValue("Created"));
        // Opt did not exist, so AddOrCreate creates it holding x followed by the separator.
        Assert.Equal("x;", existing.GetValue("Opt"));
        Assert.Null(existing.GetValue("Skipped"));
        Assert.Equal("i", existing.OpenSubKey("New").GetValue("Inner"));
        // Perm and New come first, then New's item, then the outer key's items. Key records carry
        // an empty name, and neither the found key nor the Read item gives a record.
        Assert.Equal(new[] { ":CreatePermanently", ":Create", "Inner:Create", "List:Add", "Created:Create", "Opt:AddOrCreate" },
            installedXml.AddinsReg.Select(x => x.Name + ":" + x.BehaviorString));

        // Add removes its text from the list, and Create deletes the values and keys it made.
        // AddOrCreate leaves an empty value, and the permanent key stays.
        RegEditHelper.DeleteReg(installedXml.AddinsReg);

        existing = Registry.CurrentUser.OpenSubKey(@"Software\SetupTests\Existing");
        Assert.Equal("a;b;", existing.GetValue("List"));
        Assert.Null(existing.GetValue("Created"));
        Assert.Equal("", existing.GetValue("Opt"));
        Assert.NotNull(existing.OpenSubKey("Perm"));
        Assert.Null(existing.OpenSubKey("New"));
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\SetupTests", false);
    }

    [Fact]
    public void PermanentKeysAndKeysThatWereThereStayOnUndo()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\SetupTests", false);
        Registry.CurrentUser.CreateSubKey(@"Software\SetupTests\Old").SetValue("Data", "d");
        // Perm is created permanently. Old already exists, so its Create is expected to leave the
        // key and its value in place on undo.
        var infor = SetupInforTests.Load(@"<SetupInfor><Param name='Root'>" + Root + @"</Param><ProductEntries /><FeatureEntries>
  <Key name='$(Root)\Perm' behavior='CreatePermanently' />
  <Key name='$(Root)' behavior='Find'><Key name='Old' behavior='Create' /></Key>
</FeatureEntries><ProductFile /></SetupInfor>");
        infor.OnInitializing();
        var installedXml = new InstalledXmlHelper();
        installedXml.ParamDetails.AddinsReg = "SetupTestsAddin";

        infor.OnFeatureInstalled(ref installedXml);
        RegEditHelper.DeleteReg(installedXml.AddinsReg);

        Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\SetupTests\Perm"));
        Assert.Equal("d", Registry.CurrentUser.OpenSubKey(@"Software\SetupTests\Old").GetValue("Data"));
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\SetupTests", false);
    }

    [Fact]
    public void UndoingAnAddKeepsAnExpandableValueExpandable()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\SetupTests", false);
        Registry.CurrentUser.CreateSubKey(@"Software\SetupTests").SetValue("List", "a;b;", RegistryValueKind.ExpandString);

        // A single Add record built by hand; undoing it removes b; from the value.
        RegEditHelper.DeleteReg(new System.Collections.Generic.List<RegDetails> { new RegDetails { Path = Root, Name = "List", Text = "b;", BehaviorString = "Add" } });

        var regKey = Registry.CurrentUser.OpenSubKey(@"Software\SetupTests");
        Assert.Equal("a;", regKey.GetValue("List"));
        // The rewritten value keeps the ExpandString kind it had.
        Assert.Equal(RegistryValueKind.ExpandString, regKey.GetValueKind("List"));
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\SetupTests", false);
    }

    [Fact]
    public void AddItemNeedsAnExistingValue()
    {
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\SetupTests", false);
        RegistryKey regKey;
        // The key was deleted just above, yet the call returns true with the key, so passing true
        // lets IsRegExists create it.
        Assert.True(RegEditHelper.IsRegExists(Root + @"\Add", true, out regKey));
        var items = SetupInforTests.Load("<SetupInfor><FeatureEntries><Key><Item name='List' type='STRING' behavior='Add'>a</Item></Key></FeatureEntries></SetupInfor>")
            .FeatureEntries.Keys[0].Items;
        var installedXml = new InstalledXmlHelper();

        // An Add item whose value does not exist yet returns false and records nothing.
        Assert.False(RegEditHelper.ProcessRegItem(regKey, @"Software\SetupTests\Add", items, ref installedXml));
        Assert.Empty(installedXml.AddinsReg);
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\SetupTests", false);
    }

    [Fact]
    public void RecordsAreSortedIntoProductAddinsAndComponents()
    {
        var installedXml = new InstalledXmlHelper();
        installedXml.ParamDetails.AddinsReg = "ArcGIS";
        installedXml.ComponentsReg.Add(new CommonReg { Name = "Maps", ComReg = new System.Collections.Generic.List<RegDetails>() });

        // Platform under the product key is expected to give no record, while Location under the
        // same key goes to ProductRegList.
        RegEditHelper.AddInstalledRegInfor(new RegDetails { Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\Co\ArcGIS", Name = "Platform", Text = "p", BehaviorString = "Create" }, ref installedXml);
        RegEditHelper.AddInstalledRegInfor(new RegDetails { Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\Co\ArcGIS", Name = "Location", Text = "l", BehaviorString = "Create" }, ref installedXml);
        // From this two-path Add, only the part under a folder named Maps goes to the Maps
        // component group. C:\B; ends up in none of these lists.
        RegEditHelper.AddInstalledRegInfor(new RegDetails { Path = @"HKEY_CURRENT_USER\Software\Cad", Name = "Paths", Text = @"C:\A\Maps;C:\B;", BehaviorString = "Add" }, ref installedXml);

        Assert.Equal("Location", Assert.Single(installedXml.ProductRegList).Name);
        Assert.Equal(@"C:\A\Maps;", Assert.Single(installedXml.ComponentsReg[0].ComReg).Text);
        Assert.Empty(installedXml.AddinsReg);
    }

    [Fact]
    public void MergedRecordsAddANewTextForAKnownPath()
    {
        var installedXml = new InstalledXmlHelper();
        installedXml.AddinsReg.Add(new RegDetails { Path = "p", Text = "a;" });
        installedXml.ComponentsReg.Add(new CommonReg { Name = "Maps", ComReg = new System.Collections.Generic.List<RegDetails> { new RegDetails { Path = "p", Text = "a;" } } });
        var lstNew = new System.Collections.Generic.List<RegDetails> { new RegDetails { Path = "p", Text = "a;" }, new RegDetails { Path = "p", Text = "b;" } };

        // Merging adds the record with a new text for the known path and leaves out the one whose
        // path and text are already present. The add-in list and the named component group both
        // work this way.
        installedXml.AddAddinsReg(lstNew);
        installedXml.AddComRegByName("Maps", lstNew);

        Assert.Equal(new[] { "a;", "b;" }, installedXml.AddinsReg.Select(x => x.Text));
        Assert.Equal(new[] { "a;", "b;" }, installedXml.ComponentsReg[0].ComReg.Select(x => x.Text));
    }
}
