using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using ClassControl.Domain.Models.NativeTask.OpenApp;

namespace ClassControl.Interaction.NativeTask.OpenApp;

/// <summary>
/// Picks the installed app that an open-app command names
/// </summary>
/// <remarks>
/// Score: 1 for the same name (ignoring case, spaces and punctuation) or package family name;
/// 0.5-1 when every word of the name asked for is a word of the app's name (more for fewer extra words);
/// below 0.5 when one name only contains the other. No score, no match.
/// </remarks>
public class MatchAppTask(IRepository repository) : BaseNativeTask<AppMatchInput, AppMatchOutput>(repository)
{
    protected override AppMatchOutput ExecuteTask(AppMatchInput data)
    {
        AppInfo? best = null;
        double bestScore = 0;

        foreach (var app in data.InstalledApps)
        {
            var score = Score(data.AppName, app);
            if (score > bestScore)
            {
                best = app;
                bestScore = score;
            }
        }

        return new AppMatchOutput
        {
            BestMatch = best == null ? null : AppMatchInfo.FromAppInfo(best, bestScore)
        };
    }

    protected override bool ValidateInput(AppMatchInput data)
    {
        return data != null && !string.IsNullOrWhiteSpace(data.AppName) && data.InstalledApps != null;
    }

    protected override AppMatchOutput HandleValidationError(AppMatchInput data)
    {
        return new AppMatchOutput();
    }

    private static double Score(string wanted, AppInfo app)
    {
        var wantedKey = Normalize(wanted);
        var nameKey = Normalize(app.Name);
        if (wantedKey.Length == 0 || nameKey.Length == 0)
        {
            return 0;
        }
        if (wantedKey == nameKey || string.Equals(wanted, app.PackageFamilyName, StringComparison.OrdinalIgnoreCase))
        {
            return 1;
        }

        var wantedWords = Words(wanted);
        var nameWords = Words(app.Name);
        if (wantedWords.All(nameWords.Contains))
        {
            return 0.5 + 0.5 * wantedWords.Length / nameWords.Length;
        }

        if (nameKey.Contains(wantedKey) || wantedKey.Contains(nameKey))
        {
            return 0.5 * Math.Min(nameKey.Length, wantedKey.Length) / Math.Max(nameKey.Length, wantedKey.Length);
        }

        return 0;
    }

    private static string Normalize(string? name)
    {
        return new string((name ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    private static string[] Words(string name)
    {
        return name.Split(name.Where(c => !char.IsLetterOrDigit(c)).Distinct().ToArray(), StringSplitOptions.RemoveEmptyEntries)
            .Select(w => w.ToLowerInvariant())
            .Distinct()
            .ToArray();
    }
}
