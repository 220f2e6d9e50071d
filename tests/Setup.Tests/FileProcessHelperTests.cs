/*
 * Checks the setup's file collection and MD5 lists on a small package built in a temporary folder.
 * MakePackage writes four files, each holding its own relative path, under three folders.
 * GetAllDirectoriesAndFilesFromPath fills the file and folder lists passed by ref, and MD5Helper
 * hashes the collected files so two lists can be compared.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Setup;
using Xunit;

public class FileProcessHelperTests
{
    static string MakePackage()
    {
        // A random folder under the temp path keeps runs from sharing a package. Each test deletes
        // it at the end.
        string szRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Maps/Tiles sits under Maps, so excluding Maps is expected to drop two files and two
        // folders.
        foreach (var szFile in new[] { "ArcGIS.dll", "Maps/map.xml", "Maps/Tiles/t.png", "Coords/c.xml" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(szRoot, szFile)));
            File.WriteAllText(Path.Combine(szRoot, szFile), szFile);
        }
        return szRoot;
    }

    [Fact]
    public void CollectsFilesAndFoldersLeavingOutExcludedOnes()
    {
        string szRoot = MakePackage();
        var lstFiles = new List<FileInfo>();
        var lstDirs = new List<DirectoryInfo>();

        // With Maps excluded, only ArcGIS.dll and Coords/c.xml are left, and Coords is the only
        // folder listed.
        Assert.True(FileProcessHelper.GetAllDirectoriesAndFilesFromPath(szRoot, ref lstFiles, ref lstDirs, true, new List<string> { "Maps" }));
        Assert.Equal(new[] { "ArcGIS.dll", "c.xml" }, lstFiles.Select(x => x.Name).OrderBy(x => x));
        Assert.Equal("Coords", Assert.Single(lstDirs).Name);

        lstFiles.Clear();
        lstDirs.Clear();
        Assert.True(FileProcessHelper.GetAllDirectoriesAndFilesFromPath(szRoot, ref lstFiles, ref lstDirs, true));
        // With no exclusions, all four files and the Maps, Maps/Tiles and Coords folders are
        // listed, nested ones included.
        Assert.Equal(4, lstFiles.Count);
        Assert.Equal(3, lstDirs.Count);
        // A root that does not exist returns false.
        Assert.False(FileProcessHelper.GetAllDirectoriesAndFilesFromPath(Path.Combine(szRoot, "none"), ref lstFiles, ref lstDirs, true));
        Directory.Delete(szRoot, true);
    }

    [Fact]
    public void Md5ListsMatchUntilAFileChanges()
    {
        string szRoot = MakePackage();
        var lstFiles = new List<FileInfo>();
        var lstDirs = new List<DirectoryInfo>();
        FileProcessHelper.GetAllDirectoriesAndFilesFromPath(szRoot, ref lstFiles, ref lstDirs, true);
        // md5.xml is added as a fifth listed file, but the MD5 list is expected to hold four
        // entries, so this file is left out of it.
        File.WriteAllText(Path.Combine(szRoot, "md5.xml"), "");
        lstFiles.Add(new FileInfo(Path.Combine(szRoot, "md5.xml")));

        var md5 = MD5Helper.GetMD5Info(lstFiles);
        Assert.Equal(4, md5.FileMD5List.Count);
        // Each hash is 32 characters, the hex form of a 128-bit MD5.
        Assert.Equal(32, md5.FileMD5List[0].MD5.Length);
        // A reversed list still matches, so SameMD5 does not depend on order.
        Assert.True(md5.FileMD5List.SameMD5(Enumerable.Reverse(MD5Helper.GetMD5Info(lstFiles).FileMD5List).ToList()));

        File.AppendAllText(lstFiles[0].FullName, "changed");
        // Appending to one file changes its hash, and the two lists no longer match.
        Assert.False(md5.FileMD5List.SameMD5(MD5Helper.GetMD5Info(lstFiles).FileMD5List));
        File.Delete(lstFiles[0].FullName);
        // With a listed file deleted, GetMD5Info gives null rather than a partial list.
        Assert.Null(MD5Helper.GetMD5Info(lstFiles));
        Directory.Delete(szRoot, true);
    }
}
