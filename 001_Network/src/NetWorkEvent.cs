using System;

namespace Network
{
    public class NetWorkEvent
    {
        //연결 중에는 성공 여부(bool), 이벤트를 받을 때는 socket handle
        public Object Result;
    }
}
