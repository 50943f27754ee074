/*
 * A fixed-size byte ring. _nHead marks the oldest byte and _nTail the next write slot; equal
 * indexes mean empty, so a ring of size n holds at most n-1 bytes. Enqueue overwrites the oldest
 * byte when full instead of failing. Enqueue, Dequeue, Clear, Peek and GetAllData lock on _buffer,
 * while Count, Tail and the index lookups read the indexes without a lock. The head and tail
 * fields are public and writable.
 */
using System;
using System.Collections.Generic;

namespace TempHumMonitor_Pro.entity
{
    class RingBufferRev
    {
        private readonly byte[] _buffer;
        private readonly Int32 _nSize;
        public Int32 _nHead;
        public Int32 _nTail;
        public Int32 Count
        {
            get
            {
                if (_nTail == _nHead)
                    return 0;
                // Wrapped case: with size 10, head 8 and tail 2, the count is 2 + 10 - 8 = 4.
                return _nTail > _nHead ? _nTail - _nHead : _nTail + _nSize - _nHead;
            }
        }

        public Int32 HeadIndex { get { return _nHead; } }
        public Int32 TailIndex { get { return _nTail; } }

        public RingBufferRev(Int32 nMaxLen)
        {
            _nSize = nMaxLen;
            _nTail = 0;
            _nHead = 0;
            _buffer = new byte[nMaxLen];
        }
        public int get_queue_left_size()
        {
            // Size minus the current count, so an empty ring reports the full size, one more than
            // it can actually hold.
            return _nSize - ((_nTail - _nHead + _nSize) % _nSize);
        }
        public void Enqueue(byte nData)
        {
            lock (_buffer)
            {
                _buffer[_nTail] = nData;
                _nTail = (_nTail + 1) % _nSize;
                // When the tail catches up with the head after a write, the head moves on and the
                // oldest byte is lost; a size-4 ring therefore keeps the last 3 bytes.
                if (_nTail == _nHead)
                    _nHead = (_nHead + 1) % _nSize;
            }
        }

        public byte Dequeue()
        {
            lock (_buffer)
            {
                if (_nTail == _nHead)
                    throw new InvalidOperationException("队列为空");
                byte rs = _buffer[_nHead];
                _nHead = (_nHead + 1) % _nSize;
                return rs;
            }
        }
        //清空缓存
        public void Clear()
        {
            lock (_buffer)
            {
                // Only the indexes are reset; the old bytes stay in the array until they are
                // overwritten.
                _nTail = 0;
                _nHead = 0;
            }
        }


        public byte Peek()
        {
            lock (_buffer)
            {
                if (_nTail == _nHead)
                    throw new InvalidOperationException("队列为空");
                return _buffer[_nHead];
            }
        }

        public bool IsEmpty()
        {
            if (_nTail == _nHead)
                return true;
            else
                lock (_buffer)
                {
                    return false;
                }
        }

        public byte Tail()
        {
            if (_nTail == _nHead)
                throw new InvalidOperationException("队列为空");
            // Returns the most recently written byte, wrapping to the last slot when the tail is
            // at 0.
            return _nTail == 0 ? _buffer[_nSize - 1] : _buffer[_nTail - 1];
        }
        //根据索引获取数据（第几未数据，出队一个，索引减一，这叫数据索引nIndex）
        public byte GetDataByIndex(int nDataIndex)
        {
            int pos = GetPosByIndex(nDataIndex);
            return GetDataByPos(pos);
        }
        /// <summary>
        /// Maps a logical index counted from the oldest byte to an array position: with size 10,
        /// head 8 and index 3, 11 wraps to 1, which is valid only if 1 is below the tail.
        /// </summary>
        public int GetPosByIndex(int nIndex)
        {
            if (nIndex >= _nSize)
                throw new InvalidOperationException("非法索引");
            if (_nTail == _nHead)
                throw new InvalidOperationException("队列为空");
            int nPos = _nHead + nIndex;
            if (nPos >= _nSize)
                nPos -= _nSize;
            if (IsExistsThePos(nPos))
                return nPos;
            throw new InvalidOperationException("指定索引处超出范围");
        }
        //根据实际索引获取数据（nPos在0~nSize-1内，在非空队列中）
        public byte GetDataByPos(int nPos)
        {
            if (IsExistsThePos(nPos))
                return _buffer[nPos];
            throw new InvalidOperationException("指定索引超出范围");
        }
        /// <summary>
        /// If the ring has not wrapped, valid positions are head up to tail; if it has wrapped,
        /// they are head to the end plus 0 up to tail.
        /// </summary>
        public bool IsExistsThePos(int nPos)
        {
            if (nPos >= _nSize || nPos < 0 || _nHead == _nTail)
                return false;
            else if (_nTail > _nHead)
                return nPos >= _nHead && nPos < _nTail;
            else
                return nPos < _nTail || nPos >= _nHead;
        }

        /// <summary>
        /// Returns null when empty; otherwise returns a copy ordered from oldest to newest, joining
        /// the two pieces when the data wraps, and leaves the ring unchanged.
        /// </summary>
        public byte[] GetAllData()
        {
            lock (_buffer)
            {
                if (_nTail == _nHead)
                    return null;
                List<byte> list = new List<byte>();
                if (_nHead < _nTail)
                {
                    for (int i = _nHead; i < _nTail; i++)
                        list.Add(_buffer[i]);
                }
                else
                {
                    for (int i = _nHead; i < _nSize; i++)
                        list.Add(_buffer[i]);
                    for (int i = 0; i < _nTail; i++)
                        list.Add(_buffer[i]);
                }
                return list.ToArray();
            }
        }

    }
}
