/*
 * Saves an InstalledXmlHelper to a temporary file with XmlHelper.Object2Xml, reads it back with
 * Xml2Object and checks that the values survive, including behavior strings that come back as
 * RegBehavior enum values.
 */
using System.Collections.Generic;
using System.IO;
using Setup;
using Xunit;

public class XmlHelperTests
{
    [Fact]
    public void UninstXmlIsWrittenAndReadBack()
    {
        var installedXml = new InstalledXmlHelper();
        installedXml.Config.Language = "en";
        installedXml.ParamDetails.AddinsReg = "ArcGIS";
        // The behavior is set as the string "AddOrCreate" and is checked after reading through the
        // Behavior property as RegBehavior.AddOrCreate.
        installedXml.AddinsReg.Add(new RegDetails { Path = @"HKEY_CURRENT_USER\Software\Cad", Name = "Paths", Text = "a;", BehaviorString = "AddOrCreate" });
        installedXml.ComponentsReg.Add(new CommonReg { Name = "Maps", ComReg = new List<RegDetails> { new RegDetails { Path = "p", Name = "", Text = "", BehaviorString = "Create" } } });
        string szPath = Path.GetTempFileName();

        Assert.True(XmlHelper.Object2Xml(szPath, installedXml));
        var readBack = (InstalledXmlHelper)XmlHelper.Xml2Object(szPath, typeof(InstalledXmlHelper));

        Assert.Equal("en", readBack.Config.Language);
        Assert.Equal("ArcGIS", readBack.ParamDetails.AddinsReg);
        Assert.Equal(SetupHelper.RegBehavior.AddOrCreate, Assert.Single(readBack.AddinsReg).Behavior);
        Assert.Equal("a;", readBack.AddinsReg[0].Text);
        Assert.Equal(SetupHelper.RegBehavior.Create, Assert.Single(readBack.ComponentsReg[0].ComReg).Behavior);
        // An empty Text comes back as an empty string, not null.
        Assert.Equal("", readBack.ComponentsReg[0].ComReg[0].Text);
        // ProductRegList was never filled, and it reads back as an empty list.
        Assert.Empty(readBack.ProductRegList);

        // An unclosed root element makes the file malformed, and Xml2Object then returns null
        // instead of throwing.
        File.WriteAllText(szPath, "<InstalledInfor>");
        Assert.Null(XmlHelper.Xml2Object(szPath, typeof(InstalledXmlHelper)));
        File.Delete(szPath);
    }
}
