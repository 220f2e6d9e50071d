/*
 * Runs on the shipped setup.xml and language file found beside the test binaries. The first two
 * tests check that the shipped setup initializes and that every caption has a key. The last runs a
 * whole install and uninstall on registry keys moved under HKEY_CURRENT_USER, from finding the
 * platform and its program to undoing from the saved uninst.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Setup;
using Xunit;

// The steps SetupMain joins, on the setup.xml and language file shipped beside Setup.exe.
public class SetupMainTests
{
    static string Shipped(string szName)
    {
        // Shipped files are looked for in the app domain's base directory.
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, szName);
    }

    static SetupHelper.SetupInfor LoadSetupXml(string szPath)
    {
        return (SetupHelper.SetupInfor)XmlHelper.Xml2Object(szPath, typeof(SetupHelper.SetupInfor));
    }

    [Fact]
    public void ShippedSetupXmlInitializes()
    {
        var infor = LoadSetupXml(Shipped("setup.xml"));
        infor.OnInitializing();

        // The shipped file is expected to name exactly one platform key.
        Assert.Equal(@"HKEY_LOCAL_MACHINE\SOFTWARE\CADMaker\CAD\R1", Assert.Single(infor.Platforms).Name);
        Assert.Equal("cad.exe", infor.ParamDetail.CadProcess);
        Assert.EndsWith(@"\Uninstall\ArcGISAddin", infor.ParamDetail.UninstRegPath);
        // The first item of the Platforms template holds Platform and Location, the two values the
        // install test fills in.
        Assert.Equal(new[] { "Platform", "Location" }, infor.GetTemplateEnumerable("Platforms").Items[0].Items.Select(x => x.Name));
        Assert.Equal("ArcGIS", infor.GetFixedEnumerable("Components").Items[0].Items.Find(x => x.Name == "Component").Text);
    }

    [Fact]
    public void ShippedLanguageFileHoldsEveryCaption()
    {
        // The XAML namespace that x:Key belongs to; each resource's key attribute is read in it.
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        string szPath = Shipped(Path.Combine("Resources", LoadSetupXml(Shipped("setup.xml")).Config.Language + ".xaml"));
        var keys = XDocument.Load(szPath).Root.Elements().Select(e => (string)e.Attribute(x + "Key"));

        // Every member name of ENUM_Translate must be a key in the language file; extra keys are
        // allowed.
        Assert.Empty(Enum.GetNames(typeof(TranslateHelper.ENUM_Translate)).Except(keys));
    }

    [Fact]
    public void PlatformIsFoundAndEntriesAreWrittenRecordedAndUndone()
    {
        Registry.CurrentUser.DeleteSubKeyTree("SetupMainTests", false);
        // The shipped keys, moved from HKEY_LOCAL_MACHINE\SOFTWARE to HKEY_CURRENT_USER\SetupMainTests.
        string szXml = Path.GetTempFileName();
        // With the paths moved, every key the test writes lies under SetupMainTests, which the
        // first and last registry lines delete.
        File.WriteAllText(szXml, File.ReadAllText(Shipped("setup.xml")).Replace(@"HKEY_LOCAL_MACHINE\SOFTWARE\", @"HKEY_CURRENT_USER\SetupMainTests\"));
        var infor = LoadSetupXml(szXml);
        infor.OnInitializing();
        string szPlatform = infor.Platforms[0].Name;
        // Drops the hive name before the first backslash, giving the path that
        // Registry.CurrentUser opens.
        string szPlatformKey = szPlatform.Substring(szPlatform.IndexOf('\\') + 1);
        string szAddinsKey = @"HKEY_CURRENT_USER\SetupMainTests\Norlafen\ArcGISAddin";
        // The CAD program: its key's Location holds the process, joined as IsRegExists joins it.
        string szLocation = Path.Combine(Path.GetTempPath(), "SetupMainTests");
        string szExe = szLocation + "\\" + infor.ParamDetail.CadProcess;
        Directory.CreateDirectory(szLocation);
        // A short file written as the program, whose bytes DetectProgramsPlatform is expected to
        // report as x64.
        File.WriteAllText(szExe, "MZ\nPE\0\0d");
        Registry.CurrentUser.CreateSubKey(szPlatformKey).SetValue("Location", szLocation);

        object objLocation;
        // The Location value exists, but no file named other.exe sits there, so the call returns
        // false. The real process name returns true.
        Assert.False(RegEditHelper.IsRegExists(szPlatform, "Location", out objLocation, "other.exe"));
        Assert.True(RegEditHelper.IsRegExists(szPlatform, "Location", out objLocation, infor.ParamDetail.CadProcess));
        // objLocation holds the Location value read by the call above.
        Assert.Equal("x64", RegEditHelper.DetectProgramsPlatform(objLocation + "\\" + infor.ParamDetail.CadProcess));

        // Install: the chosen platform fills the Evaluate enumerable; the component's group records its entries.
        var installedXml = new InstalledXmlHelper { Config = infor.Config, ParamDetails = infor.ParamDetail };
        installedXml.ComponentsReg.Add(new CommonReg { Name = "ArcGIS", ComReg = new List<RegDetails>() });
        var enumPlatforms = new SetupHelper.Enumerable();
        // The template's Platform and Location are filled with this run's values, and the result
        // replaces the Platforms enumerable, so the entries written next use them.
        enumPlatforms.CreateFrom(infor.GetTemplateEnumerable("Platforms"), new Dictionary<string, string> { { "Platform", szPlatform }, { "Location", szLocation } });
        enumPlatforms.AssignTo(infor.Enumerables, "Platforms");
        infor.OnFeatureInstalled(ref installedXml);
        // Feature entries are written before the add-in entries.
        infor.OnAddinsInstalled(ref installedXml);

        RegistryKey platformKey = Registry.CurrentUser.OpenSubKey(szPlatformKey);
        // Both list values are expected to gain the component folder under the location, ending
        // with the separator.
        Assert.Equal(szLocation + @"\ArcGISAddin\ArcGIS;", platformKey.OpenSubKey("Startup").GetValue("Paths"));
        Assert.Equal(szLocation + @"\ArcGISAddin\ArcGIS;", platformKey.OpenSubKey("Security").GetValue("TrustedPaths"));
        // Both list entries are recorded in the ArcGIS component group, and the add-in key is
        // recorded in the product list.
        Assert.Equal(2, installedXml.ComponentsReg[0].ComReg.Count);
        Assert.Equal(szAddinsKey, Assert.Single(installedXml.ProductRegList).Path);

        // uninst.xml, its MD5 and what iUninstall reads under the add-in's key.
        string szUninst = Path.GetTempFileName();
        string szMD5;
        object objMD5;
        // The records are saved as uninst.xml, and its MD5 is stored under the add-in's key below.
        Assert.True(XmlHelper.Object2Xml(szUninst, installedXml));
        Assert.True(MD5Helper.CalcMD5(szUninst, out szMD5));
        // This overload writes each record directly: a record with an empty name creates only the
        // key, and the other two write the Platform and InstInfo values.
        RegEditHelper.ProcessRegItem(new List<RegDetails>
        {
            new RegDetails { Path = szAddinsKey + @"\ArcGIS", Name = "" },
            new RegDetails { Path = szAddinsKey, Name = "Platform", Text = szPlatform + ";" },
            new RegDetails { Path = szAddinsKey, Name = "InstInfo", Text = szMD5 }
        });
        // The add-in key is expected to list one subkey, ArcGIS, compared without case.
        Assert.Equal("ArcGIS", Assert.Single(RegEditHelper.GetAllItemsByPath(szAddinsKey)), ignoreCase: true);
        Assert.True(RegEditHelper.IsRegExists(szAddinsKey, "InstInfo", out objMD5));
        Assert.Equal(szMD5, objMD5);

        // Uninstall from the uninst.xml read back, as iUninstall does.
        var uninst = (InstalledXmlHelper)XmlHelper.Xml2Object(szUninst, typeof(InstalledXmlHelper));
        // Component groups are undone first, then add-in entries, then product entries, which
        // include the add-in key.
        uninst.ComponentsReg.ForEach(x => RegEditHelper.DeleteReg(x.ComReg));
        RegEditHelper.DeleteReg(uninst.AddinsReg);
        RegEditHelper.DeleteReg(uninst.ProductRegList);

        // The emptied values stay expandable; Mono's registry reads an empty expandable value back as null.
        platformKey = Registry.CurrentUser.OpenSubKey(szPlatformKey);
        Assert.Equal(RegistryValueKind.ExpandString, platformKey.OpenSubKey("Startup").GetValueKind("Paths"));
        Assert.Equal("", platformKey.OpenSubKey("Startup").GetValue("Paths", null, RegistryValueOptions.DoNotExpandEnvironmentNames) ?? "");
        Assert.Equal(RegistryValueKind.ExpandString, platformKey.OpenSubKey("Security").GetValueKind("TrustedPaths"));
        Assert.Equal("", platformKey.OpenSubKey("Security").GetValue("TrustedPaths", null, RegistryValueOptions.DoNotExpandEnvironmentNames) ?? "");
        // Undoing the product record removes the add-in key together with the subkey and values
        // written after it was recorded.
        Assert.Null(Registry.CurrentUser.OpenSubKey(@"SetupMainTests\Norlafen\ArcGISAddin"));
        // No false here: the tree is expected to exist, and a missing one would throw.
        Registry.CurrentUser.DeleteSubKeyTree("SetupMainTests");
        File.Delete(szExe);
        Directory.Delete(szLocation);
        File.Delete(szXml);
        File.Delete(szUninst);
    }
}
