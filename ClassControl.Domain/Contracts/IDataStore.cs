using ClassControl.Domain.Models;

namespace ClassControl.Domain.Contracts
{
    /// <summary>
    /// 데이터 저장소 인터페이스
    /// 스레드 안전한 데이터 저장 및 조회 기능 제공
    /// </summary>
    /// <typeparam name="T">데이터 타입</typeparam>
    public interface IDataStore<T>
    {
        /// <summary>
        /// 데이터 변경 이벤트
        /// </summary>
        event EventHandler<DataChangedEventArgs<T>> DataChanged;

        /// <summary>
        /// 데이터 조회 (스레드 안전)
        /// </summary>
        /// <param name="key">조회할 키</param>
        /// <returns>저장된 값 또는 default</returns>
        T GetData(string key);

        /// <summary>
        /// 데이터 조회 (기본값 제공)
        /// </summary>
        /// <param name="key">조회할 키</param>
        /// <param name="defaultValue">키가 없을 때 반환할 기본값</param>
        /// <returns>저장된 값 또는 기본값</returns>
        T GetData(string key, T defaultValue);

        /// <summary>
        /// 데이터 설정 (스레드 안전)
        /// </summary>
        /// <param name="key">저장할 키</param>
        /// <param name="value">저장할 값</param>
        void SetData(string key, T value);

        /// <summary>
        /// 데이터 업데이트 (원자적 연산, 스레드 안전)
        /// </summary>
        /// <param name="key">업데이트할 키</param>
        /// <param name="updateFunc">업데이트 함수 (기존값 -> 새값)</param>
        void UpdateData(string key, Func<T, T> updateFunc);

        /// <summary>
        /// 데이터 삭제 (스레드 안전)
        /// </summary>
        /// <param name="key">삭제할 키</param>
        /// <returns>삭제 성공 여부</returns>
        bool RemoveData(string key);

        /// <summary>
        /// 키 존재 확인 (스레드 안전)
        /// </summary>
        /// <param name="key">확인할 키</param>
        /// <returns>키 존재 여부</returns>
        bool ContainsKey(string key);

        /// <summary>
        /// 모든 키 조회 (스레드 안전)
        /// </summary>
        /// <returns>모든 키 배열</returns>
        string[] GetAllKeys();

        /// <summary>
        /// 모든 데이터 삭제
        /// </summary>
        void Clear();

        /// <summary>
        /// 저장된 항목 수
        /// </summary>
        int Count { get; }
    }
}
