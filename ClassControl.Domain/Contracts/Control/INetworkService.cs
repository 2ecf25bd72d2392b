namespace ClassControl.Domain.Contracts.Control
{
    /// <summary>
    /// 네트워크 서비스 인터페이스 (각 기기별 프로토콜), 네트워크 요청 담당
    /// HTTP GET/POST/PUT/DELETE 요청 메서드 제공
    /// </summary>
    public interface INetworkService
    {
        /// <summary>
        /// HTTP GET 요청
        /// </summary>
        /// <typeparam name="T">응답 데이터 타입</typeparam>
        /// <param name="uri">요청 URI</param>
        /// <returns>요청 결과</returns>
        Task<T> GetAsync<T>( string uri);

        /// <summary>
        /// HTTP POST 요청
        /// </summary>
        /// <typeparam name="T">응답 데이터 타입</typeparam>
        /// <param name="uri">요청 URI</param>
        /// <param name="data">요청 데이터</param>
        /// <returns>요청 결과</returns>
        Task<T> PostAsync<T>( string uri, object data);

        /// <summary>
        /// HTTP PUT 요청
        /// </summary>
        /// <typeparam name="T">응답 데이터 타입</typeparam>
        /// <param name="uri">요청 URI</param>
        /// <param name="data">요청 데이터</param>
        /// <returns>요청 결과</returns>
        Task<T> PutAsync<T>( string uri, object data);

        /// <summary>
        /// HTTP DELETE 요청
        /// </summary>
        /// <typeparam name="T">응답 데이터 타입</typeparam>
        /// <param name="uri">요청 URI</param>
        /// <returns>요청 결과</returns>
        Task<T> DeleteAsync<T>( string uri);

        /// <summary>
        /// HTTP GET 요청으로 원시 문자열 응답을 반환합니다.
        /// </summary>
        /// <param name="uri">요청 URI</param>
        /// <returns>원시 문자열 응답</returns>
        Task<string> GetRawAsync(string uri);

        /// <summary>
        /// HTTP POST 요청으로 원시 문자열 응답을 반환합니다.
        /// </summary>
        /// <param name="uri">요청 URI</param>
        /// <param name="data">요청 데이터</param>
        /// <returns>원시 문자열 응답</returns>
        Task<string> PostRawAsync(string uri, object data);
    }
}
