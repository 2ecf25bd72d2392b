using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts
{
    /// <summary>
    /// 데이터 접근 서비스 인터페이스
    /// </summary>
    /// <typeparam name="T">데이터 타입</typeparam>
    public interface IDataAccessService<T>
    {
        /// <summary>
        /// 지정된 키의 데이터 조회
        /// </summary>
        /// <param name="key">데이터 키</param>
        /// <returns>데이터 값</returns>
        T GetData(string key);

        /// <summary>
        /// 지정된 키로 데이터 설정
        /// </summary>
        /// <param name="key">데이터 키</param>
        /// <param name="value">데이터 값</param>
        void SetData(string key, T value);

        /// <summary>
        /// 베이스 데이터 조회 (IDataStore의 원본 데이터)
        /// </summary>
        /// <param name="key">데이터 키</param>
        /// <returns>베이스 데이터 값</returns>
        T GetBaseData(string key);

        /// <summary>
        /// 데이터 추출 및 가공
        /// </summary>
        /// <typeparam name="TResult">추출할 타입</typeparam>
        /// <param name="key">데이터 키</param>
        /// <param name="extractor">데이터 추출 함수</param>
        /// <returns>추출된 데이터</returns>
        TResult ExtractData<TResult>(string key, Func<T, TResult> extractor);

        /// <summary>
        /// 데이터 변경 콜백 등록
        /// </summary>
        /// <param name="callback">데이터 변경 시 호출될 콜백</param>
        /// <returns>콜백 ID (제거용)</returns>
        string AddCallback(Action<DataChangedEventArgs<T>> callback);

        /// <summary>
        /// 데이터 변경 콜백 제거
        /// </summary>
        /// <param name="callbackId">제거할 콜백 ID</param>
        /// <returns>제거 성공 여부</returns>
        bool RemoveCallback(string callbackId);
    }
}
