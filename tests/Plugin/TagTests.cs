extern alias Plugin;
using Plugin::DB.Extensibility.Plugins;
using TagListReader = Plugin::TagListReader;
using Xunit;

namespace WelvaRo.Tests.Plugin;

/// <summary>
/// "Asignar parámetro CTE": the tag window is WPF; the tags it edits come from the Tags resource,
/// are reset to the selected level's defaults and are stored as "TagName=Value".
/// </summary>
public class TagTests
{
    [Fact]
    public void LasTagsDelRecursoSeReinicianPorNivel()
    {
        var tags = TagListReader.GetTags().ToDictionary(t => t.TagName);
        Assert.Superset(new HashSet<string>(tags.Keys),
            new HashSet<string> { "PsiRMLong", "EsqEnt", "NPilar", "PsiPilar", "Est", "VEEI", "ClaseVent", "RefMat" });

        foreach (var t in tags.Values)
            t.Reset("z");
        Assert.Equal("PsiRMLong=No", tags["PsiRMLong"].ToString());
        Assert.Equal("EsqEnt=0", tags["EsqEnt"].ToString());
        Assert.Equal("ClaseVent=", tags["ClaseVent"].ToString());
        tags["ClaseVent"].Reset("o");
        Assert.Equal("2", tags["ClaseVent"].Value);

        var tag = new Tag(" Prueba ;a;b");
        tag.Reset("s");
        Assert.Equal("Prueba=b", tag.ToString());
        tag.Reset("t");
        Assert.Equal("", tag.Value);
    }
}
