using System;

namespace TDBLoader
{
    // 가변 배열 : 고정된 배열에 내용을 넣는 형태
    // SetSize 로 Bound 값을 정해놓지 않은 상태에서는 내용을 넣을 수 없음
    public class Vector<T>
    {
        private T[] m_Member;				// 내부에 들어가는 Element 배열
        private UInt32 m_iPos;				// 현재 위치, 실제입력된 Element 개수
        private UInt32 m_iCapacity;		// 설정되어진 Bound

        // 생성자.
        public Vector()
        {
            m_iPos = 0;
            m_iCapacity = 0;
        }

        // 생성자.
        public Vector(UInt32 dwCapacity)
        {
            m_iPos = 0;
            m_iCapacity = 0;

            SetSize(dwCapacity);
        }

        //----------------------------------------------------------------------------------------------------
        // 메 서 드
        //----------------------------------------------------------------------------------------------------
        // 힙메모리를 잡아주는 용도 : 잡은 사이즈 만큼의 Element 의 가변배열 생성
        public void SetSize(UInt32 dwCapacity)
        {
            // Capacity is set even when dwCapacity is 0, but then no array is made and any
            // existing m_Member is kept, so capacity() still reports the old length.
            m_iCapacity = dwCapacity;

            // 가변 배열
            if (dwCapacity != 0)
                m_Member = new T[dwCapacity];
        }


        //============================================================================================
        // push back 으로 인덱스를 지정하지 않고 넣을수 있도록 만듬
        //============================================================================================	
        // 설정된 Bound 가 꽉(Full) 차면 false 를 반환
        public bool pushback(T member)
        {
            // Full once m_iPos reaches m_iCapacity; with capacity 0 (default constructor or after
            // Clear) every push is refused, so m_Member is never touched while null.
            if (m_iCapacity <= m_iPos)
                return false;

            m_Member[m_iPos] = member;
            m_iPos++;
            return true;
        }

        // 초기값 셋팅 : m_Member 의 Element 를 기본값으로 보내준다.
        public void Clear()
        {
            // Clear empties the elements and drops capacity to 0 but keeps the array, so pushback
            // refuses until SetSize is called again.
            if (m_Member != null)
                Array.Clear(m_Member, 0, m_Member.Length);

            m_iPos = 0;
            m_iCapacity = 0;
        }

        // 내부에 들어간 현재 Element 개수 반환
        public UInt32 Size()
        {
            return m_iPos;
        }

        // Element 사이즈 반환
        public int capacity()
        {
            // Returns the array length, not m_iCapacity; it throws if SetSize was never given a
            // non-zero size.
            return m_Member.Length;
        }

        //----------------------------------------------------------------------------------------------------
        // 프 로 퍼 티
        //----------------------------------------------------------------------------------------------------
        // 인덱스로 배열에 접근
        public T this[UInt32 dwIndex]
        {
            // Indexers check only the array bounds, not m_iPos, so slots past Size() can be read
            // or written.
            set
            {
                m_Member[dwIndex] = value;
            }

            get
            {
                return m_Member[dwIndex];
            }
        }

        // 인덱스로 배열에 접근
        public T this[int iIndex]
        {
            set
            {
                m_Member[iIndex] = value;
            }

            get
            {
                return m_Member[iIndex];
            }
        }
    }

    public static class ClassArraySet<T>
        where T : new()
    {
        public static void Set(
            T[] pkTemp,
            UInt32 dwSize)
        {
            // Fills the first dwSize slots; dwSize must not exceed the array length. For a
            // reference type default(T) is null, so each slot gets a new T; value types get
            // default(T).
            for (int i = 0; i < dwSize; i++)
                pkTemp[i] = (default(T) == null) ? new T() : default(T);
        }
    }

    public class StringClass
    {
        public string m_string;
    }

    public class TDBDefine
    {
        /// <summary>
        /// The three text limits pick the storage size: 20 bytes is short (32), 40 is medium (64),
        /// 100 is large (256).
        /// </summary>
        public const int cnCulumnNameTextCount = 32;
        public const int cnShortTextCount = 32;     // 32바이트 이하일 경우
        public const int cnMediumTextCount = 64;    // 32바이트 초과 64바이트 이하일 경우
        public const int cnLargeTextCount = 256;    // 64바이트 초과 256바이트 
        public const int MAX_COLUMN_COUNT = 150;
    }

    // -------------------------------------------------------------------
    // 
    // ETC TYPE 정의
    //
    // -------------------------------------------------------------------
    public struct RECORD_DATA
    {
        /// <summary>
        /// DataType tells which of the value fields holds the record's data.
        /// </summary>
        public TDB_TYPE DataType;
        public UInt32 IntegerValue;
        public float SingleValue;
        public StringClass StringValue;
    }

    public struct TdbFileTypeInfo
    {
        public string strFileName;	// 파일이름
        /// <summary>
        /// Order of this table in the database path, which can differ from its file name order.
        /// </summary>
        public UInt32 dwTableIndex;	// 실제 database path에 있는 테이블 순서
    };
}
