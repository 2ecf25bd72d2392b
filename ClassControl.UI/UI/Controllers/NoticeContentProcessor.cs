/*
 * Turns a JSON rich-text notice (a root object whose "content" array holds typed nodes) into a
 * render plan of paragraph and link-preview blocks plus a flat search string, and caches one parse
 * per content string. GetPlanAsync finds or creates a CacheEntry, whose lazy task runs Parse on
 * the thread pool. Parse walks the node array through ProcessNode, which dispatches to the
 * paragraph, list and link-preview handlers and recurses into nested nodes. One RenderBudget is
 * shared across the whole walk: it caps blocks, inlines and characters and records truncation.
 * Search text keeps growing after rendering stops, up to its own cap, and unparseable input yields
 * a plain-text fallback plan.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ClassControl.UI.Controllers;


internal static class NoticeContentProcessor
{
    /// <summary>
    /// ConditionalWeakTable matches keys by reference, so two equal strings that are separate
    /// instances get separate entries. An entry lives only while its key string is reachable.
    /// </summary>
    private static readonly ConditionalWeakTable<string, CacheEntry> Cache = [];

    /// <summary>
    /// Caps how many top-level nodes may render; later nodes are still walked so their text reaches
    /// the search string.
    /// </summary>
    internal const int MaxRenderNodes = 200;

    internal const int MaxRenderBlocks = 100;

    internal const int MaxRenderInlines = 400;

    /// <summary>
    /// Total characters across all rendered text runs, list prefixes included; also the length cap
    /// for the fallback plan.
    /// </summary>
    internal const int MaxRenderCharacters = 30000;

    /// <summary>
    /// Lists at indent levels above this render nothing but still contribute search text.
    /// </summary>
    internal const int MaxListDepth = 8;

    internal const int MaxSearchCharacters = 100000;

    /// <summary>
    /// Long text is split into runs of at most this length, each costing one inline. For example,
    /// 2,500 characters become runs of 1024, 1024 and 452.
    /// </summary>
    internal const int MaxTextSegmentCharacters = 1024;

    /// <summary>
    /// Blank content returns Empty without touching the cache, and a cancelled wait returns null
    /// rather than a plan. Cancellation does not stop the parse: the task keeps running and stays
    /// cached for the next caller of the same string instance.
    /// </summary>
    public static async Task<NoticeContentPlan?> GetPlanAsync(string content, CancellationToken cancellationToken = default)
    {
        if (string.IsNullOrWhiteSpace(content))
        {
            return NoticeContentPlan.Empty;
        }

        // The Lazy uses ExecutionAndPublication, so concurrent callers with the same string
        // instance share a single Parse run.
        CacheEntry entry = Cache.GetValue(content, static value => new CacheEntry(value));
        Task<NoticeContentPlan> planTask = entry.PlanTask.Value;

        while (!planTask.IsCompleted)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            // The wait polls every 16 ms because Task.WhenAny cannot observe the token.
            // ConfigureAwait(true) resumes on the caller's captured context.
            await Task.WhenAny(planTask, Task.Delay(16)).ConfigureAwait(true);
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        // The task is already complete here; awaiting it rethrows any exception Parse did not
        // catch itself.
        return await planTask.ConfigureAwait(true);
    }

    private static NoticeContentPlan Parse(string content)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(content);
            JsonElement root = document.RootElement;

            // If the root is not a JSON object, TryGetProperty throws InvalidOperationException,
            // which the catch below turns into the fallback plan.
            if (!root.TryGetProperty("content", out JsonElement contentElement)
                || contentElement.ValueKind != JsonValueKind.Array)
            {
                return CreateFallbackPlan(content);
            }

            List<NoticeBlockPlan> blocks = [];
            StringBuilder searchText = new(Math.Min(content.Length, MaxSearchCharacters));
            RenderBudget budget = new();
            int nodeIndex = 0;

            foreach (JsonElement node in contentElement.EnumerateArray())
            {
                // Nodes past the first 200, or after the budget runs out, are still processed with
                // canRender false, so only the search text gains from them.
                bool canRender = nodeIndex < MaxRenderNodes && !budget.IsExhausted;
                if (!canRender)
                {
                    budget.WasTruncated = true;
                }

                ProcessNode(node, blocks, searchText, budget, 0, canRender);
                nodeIndex++;

                // Stops early only when nothing more can change: rendering is exhausted and the
                // search text is full.
                if (budget.IsExhausted && searchText.Length >= MaxSearchCharacters)
                {
                    break;
                }
            }

            if (nodeIndex >= MaxRenderNodes && contentElement.GetArrayLength() > MaxRenderNodes)
            {
                budget.WasTruncated = true;
            }

            return new NoticeContentPlan(blocks, searchText.ToString(), budget.WasTruncated);
        }
        catch (JsonException)
        {
            return CreateFallbackPlan(content);
        }
        catch (InvalidOperationException)
        {
            return CreateFallbackPlan(content);
        }
    }

    private static void ProcessNode(
        JsonElement node,
        List<NoticeBlockPlan> blocks,
        StringBuilder searchText,
        RenderBudget budget,
        int indentLevel,
        bool canRender,
        string? paragraphPrefix = null)
    {
        // A node flags truncation only when rendering stopped because the budget ran out, not when
        // a caller made it search-only for another reason.
        if (!canRender && budget.IsExhausted)
        {
            budget.WasTruncated = true;
        }

        string? nodeType = GetString(node, "type");
        switch (nodeType)
        {
            case "paragraph":
                ProcessParagraph(node, blocks, searchText, budget, canRender, paragraphPrefix);
                break;

            case "bulletList":
                ProcessList(node, blocks, searchText, budget, indentLevel, canRender, isOrdered: false, startIndex: 1);
                break;

            case "orderedList":
                // The list starts at attrs.start when that is an integer; otherwise it defaults to
                // 1.
                int startIndex = 1;
                if (node.TryGetProperty("attrs", out JsonElement attrs)
                    && attrs.TryGetProperty("start", out JsonElement startElement)
                    && startElement.TryGetInt32(out int parsedStart))
                {
                    startIndex = parsedStart;
                }
                ProcessList(node, blocks, searchText, budget, indentLevel, canRender, isOrdered: true, startIndex: startIndex);
                break;

            case "linkPreview":
                ProcessLinkPreview(node, blocks, searchText, budget, canRender);
                break;

            // Bare text outside a paragraph feeds search only.
            case "text":
                AppendSearchPart(GetString(node, "text"), searchText);
                break;

            // Unknown node types render nothing, but their children are walked for search text.
            default:
                ProcessChildrenForSearch(node, blocks, searchText, budget, indentLevel);
                break;
        }
    }

    private static void ProcessParagraph(
        JsonElement node,
        List<NoticeBlockPlan> blocks,
        StringBuilder searchText,
        RenderBudget budget,
        bool canRender,
        string? prefix)
    {
        // A non-null inlines list means this paragraph will be emitted. It takes its block slot
        // before any children are read, so an empty paragraph still costs a block.
        List<NoticeInlinePlan>? inlines = null;

        if (canRender && budget.TryTakeBlock())
        {
            inlines = [];
        }
        else if (canRender)
        {
            budget.WasTruncated = true;
        }

        if (inlines is not null && !string.IsNullOrEmpty(prefix))
        {
            // The list marker prefix is charged to the inline and character budgets like ordinary
            // unmarked text.
            AddTextSegments(prefix, default, inlines, budget);
        }

        if (node.TryGetProperty("content", out JsonElement children)
            && children.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement child in children.EnumerateArray())
            {
                string? childType = GetString(child, "type");
                if (childType == "text")
                {
                    string? text = GetString(child, "text");
                    AppendSearchPart(text, searchText);

                    // Once the budget is exhausted, the remaining text is still searchable but no
                    // longer rendered.
                    if (inlines is not null && budget.IsExhausted)
                    {
                        budget.WasTruncated = true;
                    }
                    else if (inlines is not null)
                    {
                        AddTextSegments(text, ParseMarks(child), inlines, budget);
                    }
                }
                else if (childType == "hardBreak")
                {
                    if (inlines is not null && budget.IsExhausted)
                    {
                        budget.WasTruncated = true;
                    }
                    else if (inlines is not null && budget.TryTakeInline())
                    {
                        inlines.Add(new NoticeLineBreakPlan());
                    }
                }
                else
                {
                    // Other nodes nested in a paragraph, such as lists, only contribute search
                    // text and add no blocks.
                    ProcessNode(child, blocks, searchText, budget, 0, canRender: false);
                }
            }
        }

        if (inlines is not null)
        {
            blocks.Add(new NoticeParagraphPlan(inlines));
        }
    }

    private static void ProcessList(
        JsonElement node,
        List<NoticeBlockPlan> blocks,
        StringBuilder searchText,
        RenderBudget budget,
        int indentLevel,
        bool canRender,
        bool isOrdered,
        int startIndex)
    {
        // Past the depth cap the list and all its children turn search-only; truncation is flagged
        // only if this list could have rendered.
        if (indentLevel > MaxListDepth)
        {
            if (canRender)
            {
                budget.WasTruncated = true;
            }

            canRender = false;
        }

        if (!node.TryGetProperty("content", out JsonElement items)
            || items.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        int itemIndex = 0;

        foreach (JsonElement item in items.EnumerateArray())
        {
            if (GetString(item, "type") != "listItem"
                || !item.TryGetProperty("content", out JsonElement childNodes)
                || childNodes.ValueKind != JsonValueKind.Array)
            {
                // Entries that are not well-formed listItems still advance the counter, so
                // numbering skips them. For example, with start 3 and a bad second entry, the
                // valid items read 3 and 5.
                itemIndex++;
                continue;
            }

            // Each level indents by four spaces. For example, at level 2 the second item of an
            // ordered list starting at 1 gets "        2. ".
            string indent = new(' ', indentLevel * 4);
            string prefix = isOrdered
                ? $"{indent}{startIndex + itemIndex}. "
                : $"{indent}• ";

            // Only the first paragraph of an item carries the marker; later paragraphs render
            // without a prefix, and nested lists build their own markers.
            bool isFirstParagraph = true;
            foreach (JsonElement childNode in childNodes.EnumerateArray())
            {
                string? childType = GetString(childNode, "type");
                // The budget is rechecked for each child, so an item stops rendering partway once
                // a cap is reached.
                bool childCanRender = canRender && !budget.IsExhausted;

                ProcessNode(
                    childNode,
                    blocks,
                    searchText,
                    budget,
                    childType == "bulletList" || childType == "orderedList"
                        ? indentLevel + 1
                        : indentLevel,
                    childCanRender,
                    childType == "paragraph" && isFirstParagraph ? prefix : null);

                if (childType == "paragraph")
                {
                    isFirstParagraph = false;
                }
            }

            itemIndex++;
        }
    }

    /// <summary>
    /// Title and description always reach search. A block needs a non-empty url, a renderable
    /// context and a free block slot, and the preview's text is not charged to the character
    /// budget.
    /// </summary>
    private static void ProcessLinkPreview(
        JsonElement node,
        List<NoticeBlockPlan> blocks,
        StringBuilder searchText,
        RenderBudget budget,
        bool canRender)
    {
        if (!node.TryGetProperty("attrs", out JsonElement attrs))
        {
            return;
        }

        string? url = GetString(attrs, "url");
        string? title = GetString(attrs, "title");
        string? description = GetString(attrs, "description");

        AppendSearchPart(title, searchText);
        AppendSearchPart(description, searchText);

        if (!canRender || string.IsNullOrEmpty(url) || !budget.TryTakeBlock())
        {
            return;
        }

        blocks.Add(new NoticeLinkPreviewPlan(url, title, description, GetString(attrs, "image")));
    }

    private static void ProcessChildrenForSearch(
        JsonElement node,
        List<NoticeBlockPlan> blocks,
        StringBuilder searchText,
        RenderBudget budget,
        int indentLevel)
    {
        if (!node.TryGetProperty("content", out JsonElement children)
            || children.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        foreach (JsonElement child in children.EnumerateArray())
        {
            ProcessNode(child, blocks, searchText, budget, indentLevel, canRender: false);
        }
    }

    /// <summary>
    /// Each segment costs one inline plus its length in characters. For example, with 100
    /// characters left and a 300-character text, one 100-character run is added and truncation is
    /// flagged.
    /// </summary>
    private static void AddTextSegments(
        string? text,
        TextMarks marks,
        List<NoticeInlinePlan> inlines,
        RenderBudget budget)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        int offset = 0;
        while (offset < text.Length)
        {
            int remainingCharacters = budget.RemainingCharacters;
            if (remainingCharacters <= 0 || !budget.TryTakeInline())
            {
                budget.WasTruncated = true;
                break;
            }

            int length = Math.Min(
                Math.Min(MaxTextSegmentCharacters, text.Length - offset),
                remainingCharacters);
            string segment = text.Substring(offset, length);
            budget.TakeCharacters(length);

            inlines.Add(new NoticeTextRunPlan(
                segment,
                marks.IsBold,
                marks.IsItalic,
                marks.IsUnderline,
                marks.LinkHref));

            offset += length;

            // Ends once the character budget hits exactly zero with text still left, so the next
            // loop pass does not need to handle that case.
            if (offset < text.Length && budget.RemainingCharacters == 0)
            {
                budget.WasTruncated = true;
                break;
            }
        }
    }

    private readonly record struct TextMarks(
        bool IsBold,
        bool IsItalic,
        bool IsUnderline,
        string? LinkHref);

    /// <summary>
    /// Missing or non-array marks give default: no styling and no link. Unknown mark types are
    /// ignored, and a later link mark replaces an earlier href.
    /// </summary>
    private static TextMarks ParseMarks(JsonElement textNode)
    {
        if (!textNode.TryGetProperty("marks", out JsonElement marks)
            || marks.ValueKind != JsonValueKind.Array)
        {
            return default;
        }

        bool isBold = false;
        bool isItalic = false;
        bool isUnderline = false;
        string? linkHref = null;

        foreach (JsonElement mark in marks.EnumerateArray())
        {
            string? markType = GetString(mark, "type");
            switch (markType)
            {
                case "bold":
                    isBold = true;
                    break;

                case "italic":
                    isItalic = true;
                    break;

                case "underline":
                    isUnderline = true;
                    break;

                case "link":
                    if (mark.TryGetProperty("attrs", out JsonElement linkAttrs))
                    {
                        linkHref = GetString(linkAttrs, "href");
                    }
                    break;
            }
        }

        return new TextMarks(isBold, isItalic, isUnderline, linkHref);
    }

    /// <summary>
    /// Parts are joined by single spaces and the last one is cut to fit. For example, at length
    /// 99,990 a 20-character value adds a space and then only 9 characters, reaching exactly
    /// 100,000.
    /// </summary>
    private static void AppendSearchPart(string? value, StringBuilder result)
    {
        if (string.IsNullOrEmpty(value) || result.Length >= MaxSearchCharacters)
        {
            return;
        }

        if (result.Length > 0)
        {
            result.Append(' ');
        }

        int length = Math.Min(value.Length, MaxSearchCharacters - result.Length);
        result.Append(value, 0, length);
    }

    /// <summary>
    /// Shows the raw content as one plain paragraph of 1024-character runs, bypassing RenderBudget.
    /// For 40,000 characters it keeps 30,000 in 30 runs (29×1024 + 304) and flags truncation, while
    /// search keeps all 40,000.
    /// </summary>
    private static NoticeContentPlan CreateFallbackPlan(string content)
    {
        string text = content.Length > MaxRenderCharacters
            ? content[..MaxRenderCharacters]
            : content;

        List<NoticeInlinePlan> inlines = [];
        for (int offset = 0; offset < text.Length; offset += MaxTextSegmentCharacters)
        {
            int length = Math.Min(MaxTextSegmentCharacters, text.Length - offset);
            inlines.Add(new NoticeTextRunPlan(text.Substring(offset, length), false, false, false, null));
        }

        string search = content.Length > MaxSearchCharacters
            ? content[..MaxSearchCharacters]
            : content;

        return new NoticeContentPlan(
            [new NoticeParagraphPlan(inlines)],
            search,
            content.Length > MaxRenderCharacters);
    }

    /// <summary>
    /// Returns null for a missing or non-string property; if the element is not an object,
    /// TryGetProperty throws InvalidOperationException, which Parse catches.
    /// </summary>
    private static string? GetString(JsonElement element, string propertyName)
    {
        return element.TryGetProperty(propertyName, out JsonElement value)
            && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    /// <summary>
    /// The Lazy captures the content string, so the cached task parses exactly the string the entry
    /// is keyed by.
    /// </summary>
    private sealed class CacheEntry(string content)
    {
        public Lazy<Task<NoticeContentPlan>> PlanTask { get; } = new(
            () => Task.Run(() => Parse(content)),
            LazyThreadSafetyMode.ExecutionAndPublication);
    }

    /// <summary>
    /// Created once per Parse call and mutated throughout the recursive walk. WasTruncated only
    /// ever moves from false to true.
    /// </summary>
    private sealed class RenderBudget
    {
        private int _blocks;
        private int _inlines;
        private int _characters;

        public bool WasTruncated { get; set; }

        public int RemainingCharacters => MaxRenderCharacters - _characters;

        /// <summary>
        /// Exhausted as soon as any one of the three caps is reached.
        /// </summary>
        public bool IsExhausted =>
            _blocks >= MaxRenderBlocks
            || _inlines >= MaxRenderInlines
            || _characters >= MaxRenderCharacters;

        public bool TryTakeBlock()
        {
            if (_blocks >= MaxRenderBlocks)
            {
                WasTruncated = true;
                return false;
            }

            _blocks++;
            return true;
        }

        public bool TryTakeInline()
        {
            if (_inlines >= MaxRenderInlines)
            {
                WasTruncated = true;
                return false;
            }

            _inlines++;
            return true;
        }

        /// <summary>
        /// Does no bound check; AddTextSegments clamps each count to RemainingCharacters before
        /// calling.
        /// </summary>
        public void TakeCharacters(int count) => _characters += count;
    }
}
