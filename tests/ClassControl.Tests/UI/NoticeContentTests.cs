using ClassControl.Converters;
using ClassControl.UI.Controllers;
using Xunit;

namespace ClassControl.Tests.UI;

/// <summary>
/// Notice content (TipTap JSON from the server) as the notice cards and the notice search read it:
/// NoticeContentProcessor's render plan and search text, TextLinkController's links in plain text.
/// </summary>
public class NoticeContentTests
{
    private static Task<NoticeContentPlan?> Plan(string json) => NoticeContentProcessor.GetPlanAsync(json);

    private static string Text(NoticeBlockPlan block) =>
        string.Concat(((NoticeParagraphPlan)block).Inlines.OfType<NoticeTextRunPlan>().Select(r => r.Text));

    [Fact]
    public async Task TipTapNotice_BecomesParagraphsListsAndLinkPreview_WithMarksAndSearchText()
    {
        const string json = """
        {"type":"doc","content":[
          {"type":"paragraph","content":[
            {"type":"text","text":"Bring "},
            {"type":"text","text":"your book","marks":[{"type":"bold"},{"type":"italic"}]},
            {"type":"hardBreak"},
            {"type":"text","text":"see site","marks":[{"type":"link","attrs":{"href":"https://school.example/a"}},{"type":"underline"}]}]},
          {"type":"bulletList","content":[
            {"type":"listItem","content":[{"type":"paragraph","content":[{"type":"text","text":"pen"}]},
              {"type":"orderedList","attrs":{"start":3},"content":[
                {"type":"listItem","content":[{"type":"paragraph","content":[{"type":"text","text":"red"}]}]},
                {"type":"listItem","content":[{"type":"paragraph","content":[{"type":"text","text":"blue"}]}]}]}]}]},
          {"type":"linkPreview","attrs":{"url":"https://video.example/v","title":"Lesson video","description":"Part 1","image":"https://video.example/v.png"}},
          {"type":"heading","content":[{"type":"text","text":"hidden heading"}]}
        ]}
        """;

        var plan = await Plan(json);

        Assert.NotNull(plan);
        Assert.False(plan!.IsTruncated);
        Assert.Equal(5, plan.Blocks.Count);

        var first = ((NoticeParagraphPlan)plan.Blocks[0]).Inlines;
        Assert.Equal(4, first.Count);
        Assert.Equal(new NoticeTextRunPlan("Bring ", false, false, false, null), first[0]);
        Assert.Equal(new NoticeTextRunPlan("your book", true, true, false, null), first[1]);
        Assert.IsType<NoticeLineBreakPlan>(first[2]);
        Assert.Equal(new NoticeTextRunPlan("see site", false, false, true, "https://school.example/a"), first[3]);

        Assert.Equal("• pen", Text(plan.Blocks[1]));
        Assert.Equal("    3. red", Text(plan.Blocks[2]));
        Assert.Equal("    4. blue", Text(plan.Blocks[3]));
        Assert.Equal(new NoticeLinkPreviewPlan("https://video.example/v", "Lesson video", "Part 1", "https://video.example/v.png"), plan.Blocks[4]);

        // Everything readable is searchable, also what is not drawn (the heading).
        Assert.Equal("Bring  your book see site pen red blue Lesson video Part 1 hidden heading", plan.SearchText);
    }

    [Theory]
    [InlineData("Plain notice text, not JSON")]
    [InlineData("{\"type\":\"doc\"}")]
    [InlineData("[1,2,3]")]
    public async Task ContentThatIsNotATipTapDocument_IsShownAndSearchedAsPlainText(string content)
    {
        var plan = await Plan(content);

        var run = Assert.IsType<NoticeTextRunPlan>(Assert.Single(((NoticeParagraphPlan)Assert.Single(plan!.Blocks)).Inlines));
        Assert.Equal(content, run.Text);
        Assert.Equal(content, plan.SearchText);
        Assert.False(plan.IsTruncated);
    }

    [Fact]
    public async Task EmptyContent_HasNoBlocks()
    {
        Assert.Same(NoticeContentPlan.Empty, await Plan("  "));
    }

    [Fact]
    public async Task LongNotice_IsDrawnUpToTheBudgetAndMarkedTruncated_ButStaysSearchable()
    {
        // 150 paragraphs: drawing stops at MaxRenderBlocks, the search text keeps every paragraph.
        var paragraphs = Enumerable.Range(1, 150).Select(i => $"{{\"type\":\"paragraph\",\"content\":[{{\"type\":\"text\",\"text\":\"p{i}\"}}]}}");
        var plan = await Plan("{\"type\":\"doc\",\"content\":[" + string.Join(",", paragraphs) + "]}");

        Assert.True(plan!.IsTruncated);
        Assert.Equal(NoticeContentProcessor.MaxRenderBlocks, plan.Blocks.Count);
        Assert.EndsWith("p149 p150", plan.SearchText);

        // One long text run is cut into segments of at most MaxTextSegmentCharacters.
        var longText = new string('x', NoticeContentProcessor.MaxTextSegmentCharacters * 2 + 10);
        var single = await Plan("{\"type\":\"doc\",\"content\":[{\"type\":\"paragraph\",\"content\":[{\"type\":\"text\",\"text\":\"" + longText + "\"}]}]}");
        var runs = ((NoticeParagraphPlan)Assert.Single(single!.Blocks)).Inlines.Cast<NoticeTextRunPlan>().Select(r => r.Text.Length);
        Assert.Equal(new[] { 1024, 1024, 10 }, runs);
        Assert.False(single.IsTruncated);
    }

    [Fact]
    public async Task CancelledRequest_GetsNoPlan()
    {
        using var cts = new CancellationTokenSource();
        cts.Cancel();
        Assert.Null(await NoticeContentProcessor.GetPlanAsync("{\"type\":\"doc\",\"content\":[]} cancelled", cts.Token));
    }

    [Theory]
    [InlineData("Go to www.school.example/class today", new[] { "https://www.school.example/class" })]
    [InlineData("http://a.example and https://b.example/x?y=1", new[] { "http://a.example", "https://b.example/x?y=1" })]
    [InlineData("no link here.", new string[0])]
    public void PlainTextLinks_AreFoundAndGetAScheme(string text, string[] urls)
    {
        Assert.Equal(urls, TextLinkController.ExtractUrls(text));
        Assert.Equal(urls.Length > 0, TextLinkController.ContainsUrls(text));
    }

    [Fact]
    public void NoticeDates_OlderThanYesterday_AreShownAsMonthDayOrYearMonthDay()
    {
        var now = DateTime.UtcNow;
        Assert.Equal($"{(now.Year - 1) % 100:00}/06/15", RelativeTimeConverter.GetRelativeTimeString(new DateTime(now.Year - 1, 6, 15, 8, 0, 0, DateTimeKind.Utc)));
        if (now.DayOfYear > 3)
        {
            Assert.Equal("01/01", RelativeTimeConverter.GetRelativeTimeString(new DateTime(now.Year, 1, 1, 8, 0, 0, DateTimeKind.Utc)));
        }
        Assert.Equal(string.Empty, RelativeTimeConverter.GetRelativeTimeString(default));
    }
}
