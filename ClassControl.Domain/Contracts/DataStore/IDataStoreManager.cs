using ClassControl.Domain.Enums;

namespace ClassControl.Domain.Contracts.DataStore
{
    /// <summary>
    /// DataStore 관리자 인터페이스
    /// 여러 DataStore 인스턴스를 관리하고 조정하는 기능 제공
    /// </summary>
    public abstract class IDataStoreManager
    {
        /// <summary>
        /// DataStore 등록
        /// </summary>
        /// <param name="databaseType">인스턴스 키</param>
        /// <param name="dataStore">DataStore 인스턴스</param>
        public abstract void RegisterDataStore<T>(DatabaseType databaseType, IDataStore<T> dataStore);

        /// <summary>
        /// DataStore 조회
        /// </summary>
        /// <param name="databaseType">인스턴스 키</param>
        /// <returns>DataStore 인스턴스</returns>
        public abstract IDataStore<T> GetDataStore<T>(DatabaseType databaseType);

        /// <summary>
        /// 모든 DataStore의 데이터 초기화
        /// </summary>
        public abstract void ClearAllDataStores();
            
        /// <summary>
        /// 전체 DataStore 개수
        /// </summary>
        public abstract int Count { get; }
    }
}
