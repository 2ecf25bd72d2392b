/*
 * Immutable records lay out notice content as a tree: a plan holds blocks (paragraphs or link
 * previews), and each paragraph holds inline text runs or line breaks, alongside flat search text
 * and a truncation flag.
 */
using System;
using System.Collections.Generic;

namespace ClassControl.UI.Controllers;

internal sealed record NoticeContentPlan(
    IReadOnlyList<NoticeBlockPlan> Blocks,
    string SearchText,
    bool IsTruncated)
{
    /// <summary>
    /// One shared instance with no blocks, empty search text and no truncation.
    /// </summary>
    public static NoticeContentPlan Empty { get; } = new(Array.Empty<NoticeBlockPlan>(), string.Empty, false);
}

internal abstract record NoticeBlockPlan;

internal sealed record NoticeParagraphPlan(IReadOnlyList<NoticeInlinePlan> Inlines) : NoticeBlockPlan;

internal sealed record NoticeLinkPreviewPlan(string Url, string Title, string Description, string Image)
    : NoticeBlockPlan;

internal abstract record NoticeInlinePlan;

/// <summary>
/// Each run carries its own formatting flags and link target.
/// </summary>
internal sealed record NoticeTextRunPlan(
    string Text,
    bool IsBold,
    bool IsItalic,
    bool IsUnderline,
    string LinkHref) : NoticeInlinePlan;

internal sealed record NoticeLineBreakPlan : NoticeInlinePlan;
