/*
 * Checks how setup XML is loaded, merged and initialized. Load writes the XML to a temporary file
 * and reads it back as a SetupInfor. MergeWith joins a second file into the first, and
 * OnInitializing then works out parameters and platforms, so merging comes before it.
 */
using System;
using System.IO;
using System.Linq;
using Setup;
using Xunit;

public class SetupInforTests
{
    /// <summary>
    /// AddinsFolder is calculated from two params. The platform key is expanded once per Version
    /// item and kept only where the condition holds.
    /// </summary>
    const string MainXml = @"<SetupInfor>
  <Config><Language>en</Language></Config>
  <Feature><Item>feature.xml</Item></Feature>
  <Param name='AddinsReg'>ArcGIS</Param>
  <Param name='Cad'>Cad</Param>
  <ParamCalc name='AddinsFolder'>$(Cad)\$(AddinsReg)</ParamCalc>
  <Enumerable name='Version' type='Fixed'>
    <EnumItem><Item name='V'>2019</Item></EnumItem>
    <EnumItem><Item name='V'>2021</Item></EnumItem>
  </Enumerable>
  <Platform name='HKEY_CURRENT_USER\Software\$(Cad)\$(V)' enum='Version' condition='$(V)&gt;=2020' behavior='Find'>
    <Item name='Location' behavior='Read' />
  </Platform>
  <ProductEntries />
  <FeatureEntries />
  <ProductFile />
</SetupInfor>";

    /// <summary>
    /// A feature file that only adds one param, to be merged in.
    /// </summary>
    const string FeatureXml = @"<SetupInfor>
  <Param name='CadProcess'>cad.exe</Param>
</SetupInfor>";

    /// <summary>
    /// Xml2Object reads from a path, so the text goes through a temporary file that is deleted once
    /// read.
    /// </summary>
    internal static SetupHelper.SetupInfor Load(string szXml)
    {
        string szPath = Path.GetTempFileName();
        File.WriteAllText(szPath, szXml);
        var infor = (SetupHelper.SetupInfor)XmlHelper.Xml2Object(szPath, typeof(SetupHelper.SetupInfor));
        File.Delete(szPath);
        return infor;
    }

    [Fact]
    public void MergedSetupInitializesParamsAndPlatforms()
    {
        var infor = Load(MainXml);
        infor.MergeWith(Load(FeatureXml));
        infor.OnInitializing();

        Assert.Equal(@"Cad\ArcGIS", infor.ParamDetail.AddinsFolder);
        Assert.Equal("cad.exe", infor.ParamDetail.CadProcess);
        // The uninstall path ends with the AddinsReg value, ArcGIS.
        Assert.EndsWith(@"\Uninstall\ArcGIS", infor.ParamDetail.UninstRegPath);
        // 2019 is expanded and then filtered out by the condition.
        var platform = Assert.Single(infor.Platforms);
        Assert.Equal(@"HKEY_CURRENT_USER\Software\Cad\2021", platform.Name);
        // The expanded platform no longer names an enumerable.
        Assert.Null(platform.Enums);
        Assert.Equal("Location", Assert.Single(platform.Items).Name);
    }

    [Fact]
    public void MergeRejectsDuplicates()
    {
        var infor = Load(MainXml);
        // Config is checked before params: this file still repeats the Cad param, yet the error
        // names the Config.
        Assert.Equal("Duplicated Config", Assert.Throws<Exception>(() => infor.MergeWith(Load(MainXml.Replace("<Param name='AddinsReg'>ArcGIS</Param>", "")))).Message);
        // A param name that is already present fails with a general list message.
        Assert.Equal("Duplicated item in list", Assert.Throws<Exception>(() => infor.MergeWith(Load("<SetupInfor><Param name='Cad'>x</Param></SetupInfor>"))).Message);
    }

    [Fact]
    public void InitializingRejectsUnknownEnumAndMismatchedCondition()
    {
        var infor = Load(MainXml.Replace("enum='Version'", "enum='Missing'"));
        // A platform that names an unknown enumerable fails during initializing.
        Assert.Equal("Invalide Enumerable", Assert.Throws<Exception>(() => infor.OnInitializing()).Message);

        // Putting the parameter in quotes in the condition is expected to fail with a mismatch
        // message.
        infor = Load(MainXml.Replace("'$(V)&gt;=2020'", "\"'$(V)'&gt;=2020\""));
        Assert.Equal("condition parameters mismatched", Assert.Throws<Exception>(() => infor.OnInitializing()).Message);
    }

    [Fact]
    public void LaterParamsReplaceWhatEarlierOnesLeft()
    {
        // ReplaceParams goes through the params once each, in file order. With A before B, putting
        // in B brings back $(A) after A's turn has passed, leaving $(A)2. With B first, A's turn
        // comes after it and gives 12.
        var infor = Load("<SetupInfor><Param name='A'>1</Param><Param name='B'>$(A)2</Param></SetupInfor>");
        Assert.Equal("$(A)2", infor.ReplaceParams("$(B)"));
        Assert.Equal("12", Load("<SetupInfor><Param name='B'>$(A)2</Param><Param name='A'>1</Param></SetupInfor>").ReplaceParams("$(B)"));
    }
}
