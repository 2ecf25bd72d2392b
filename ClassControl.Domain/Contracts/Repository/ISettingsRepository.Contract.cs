/*
 * Saves and reads the app Settings object.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Repository;

public interface ISettingsRepository
{
    void SaveSettings(Settings settings);
    Settings GetSettings();
}
