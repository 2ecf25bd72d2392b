/*
 * Keeps the current class-join response under one fixed key and reads its token, URL and room
 * name, each returning an empty string when no response is stored.
 */
using System.Collections.Generic;

using ClassControl.Domain.Models;

namespace Database.InMemoryStore
{
	public class LiveKitTokenDataStore : InMemoryDataStore<JoinClassResponse>
	{
		public LiveKitTokenDataStore() : base()
		{
		}

		public LiveKitTokenDataStore(IDictionary<string, JoinClassResponse> initialData) : base(initialData)
		{
		}

		public JoinClassResponse GetCurrentTokenData()
		{
			return GetData("current_token_data", null);
		}

		public void SetCurrentTokenData(JoinClassResponse liveKitResponse)
		{
			SetData("current_token_data", liveKitResponse);
		}

		public void ClearCurrentTokenData()
		{
			RemoveData("current_token_data");
		}

		public string GetToken()
		{
			var tokenData = GetCurrentTokenData();
			if (tokenData == null)
				return "";
			// The ??= writes an empty string back into the stored response when Token is null, so
			// the cached object itself changes; GetUrl and GetRoomName do the same.
			return tokenData.Token ??= "";
		}

		public string GetUrl()
		{
			var tokenData = GetCurrentTokenData();
			if (tokenData == null)
				return "";
			return tokenData.Url ??= "";
		}

		public string GetRoomName()
		{
			var tokenData = GetCurrentTokenData();
			if (tokenData == null)
				return "";
			return tokenData.roomName ??= "";
		}

		public override string ToString()
		{
			return $"Token data: Url = {GetUrl()}, token = {GetToken()}";
		}
	}
}
