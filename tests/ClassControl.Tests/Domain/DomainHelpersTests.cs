using System.Text.Json;
using ClassControl.Common;
using ClassControl.Domain.Enums.Classroom.SettingStatus;
using ClassControl.Domain.Enums.Notice;
using ClassControl.Domain.Models.Notice;
using Xunit;

namespace ClassControl.Tests.Domain;

public class DomainHelpersTests
{
    [Fact]
    public void NoticeContent_TipTapNodesBecomeTheirContentTypes()
    {
        const string json = """
        {"type":"paragraph","content":[
          {"type":"text","text":"Read this","marks":[{"type":"link","attrs":{"href":"https://example.org/a"}},{"type":"bold"}]},
          {"type":"linkPreview","attrs":{"url":"https://example.org/p","title":"T","description":"D","image":"https://example.org/i.png"}},
          {"type":"hardBreak"},
          {"type":"somethingElse"},
          {"text":"no type"}]}
        """;

        var paragraph = JsonSerializer.Deserialize<NoticeParagraphContent>(json)!;

        Assert.Equal(NoticeDataType.Paragraph, paragraph.Type);
        var text = Assert.IsType<NoticeTextContent>(paragraph.Content![0]);
        Assert.Equal("Read this", text.Text);
        Assert.Equal(NoticeMarkType.Link, text.Marks![0].MarksType);
        Assert.Equal("https://example.org/a", text.Marks[0].Attrs!.Href);
        Assert.Equal(NoticeMarkType.Bold, text.Marks[1].MarksType);
        var preview = Assert.IsType<NoticeLinkPreview>(paragraph.Content[1]);
        Assert.Equal("https://example.org/p", preview.Attrs!.URL);
        Assert.Equal("T", preview.Attrs.Title);
        Assert.IsType<NoticeHardBreakContent>(paragraph.Content[2]);
        Assert.Equal(NoticeDataType.UNKNOWN, paragraph.Content[3].Type);
        Assert.Equal(typeof(NoticeBaseContent), paragraph.Content[4].GetType());
    }

    [Fact]
    public void LanguageStatus_CultureCodeBothWays()
    {
        Assert.Equal("ko-KR", LanguageStatus.Korean.GetCultureCode());
        Assert.Equal("en-US", LanguageStatus.EnglishUnitedStates.GetCultureCode());
        Assert.Equal(LanguageStatus.Korean, LanguageStatusHelper.FromCultureCode("ko-KR"));
        Assert.Equal(LanguageStatus.EnglishUnitedStates, LanguageStatusHelper.FromCultureCode("en-US"));
        // An unknown code falls back to the first language.
        Assert.Equal(default(LanguageStatus), LanguageStatusHelper.FromCultureCode("xx-XX"));
    }

    [Fact]
    public void Logger_WritesToTheInitFileWithIdsMasked()
    {
        var dir = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "cc-log-" + Guid.NewGuid().ToString("N")));
        Logger.Init(dir, "test.log");
        Logger.Initialize();

        Logger.I($"joined {Logger.MaskId("classroom-12345")} as {Logger.MaskName("Kim")}");
        Logger.E(new InvalidOperationException("boom"), "failed");

        var text = File.ReadAllText(Path.Combine(dir.FullName, "test.log"));
        Assert.Contains("[I]", text);
        Assert.Contains("clas***********", text);
        Assert.DoesNotContain("classroom-12345", text);
        Assert.Contains("K**", text);
        Assert.Contains("failed | InvalidOperationException: boom", text);
        Assert.Contains(nameof(Logger_WritesToTheInitFileWithIdsMasked), text);
    }
}
