/*
 * Exposes the current JoinClassResponse, held in a LiveKitTokenDataStore, through
 * ILivekitRepository. The room name, URL and token getters read single values from that stored
 * response, and ClearLivekitTokenData drops it. Every member delegates directly to the store.
 */
using ClassControl.Domain.Contracts.Repository;
using ClassControl.Domain.Models;
using Database.InMemoryStore;
using System;

namespace Database.Repositories
{
    public class LivekitRepository : ILivekitRepository
    {
        private readonly LiveKitTokenDataStore _dataStore;
        public LivekitRepository(LiveKitTokenDataStore dataStore)
        {
            // A null store fails here at construction, not on a later token read.
            _dataStore = dataStore ?? throw new ArgumentNullException(nameof(dataStore));
        }

        public JoinClassResponse GetLivekitTokenData()
        {
            return _dataStore.GetCurrentTokenData();
        }

        public void SetLivekitTokenData(JoinClassResponse liveKitResponse)
        {
            _dataStore.SetCurrentTokenData(liveKitResponse);
        }

        public string GetRoomName() {
            return _dataStore.GetRoomName();
        }

        public string GetLivekitURL() {
            return _dataStore.GetUrl();
        }

        public string GetLivekitToken() {
            return _dataStore.GetToken();
        }

        public void ClearLivekitTokenData()
        {
            _dataStore.ClearCurrentTokenData();
        }

    }
}
