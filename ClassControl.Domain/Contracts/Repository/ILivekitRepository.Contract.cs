/*
 * Keeps the LiveKit JoinClassResponse, alongside getters for the room name, URL and token and a
 * clear.
 */
using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts.Repository;

public interface ILivekitRepository
{
    JoinClassResponse GetLivekitTokenData();
    void SetLivekitTokenData(JoinClassResponse liveKitResponse);
    string GetRoomName();
    string GetLivekitURL();
    string GetLivekitToken();
    void ClearLivekitTokenData();
}
