/*
 * A fixed-size ring buffer: pos is the array slot of the front element, and element i lives at
 * (pos + i) % capacity, so pushing or popping at either end moves no items. Every element index is
 * checked against count. The push and insert methods refuse to fill the last free slot, so a queue
 * of capacity 16 holds at most 15 items.
 */
using System;

public class CyclicQueue<T>
{
    //------------------------------------------
    // Public Properties
    //------------------------------------------
    public int count
    {
        get { return _count; }
        private set { _count = value; }
    }
    public int capacity { get; private set; }

    //------------------------------------------
    // Private Variables
    //------------------------------------------
    private int     pos;
    private int     _count;

    private T[]     queue;

    //------------------------------------------
    // Public Functions
    //------------------------------------------
    public CyclicQueue( int pMaxCapacity )
    {
        capacity = pMaxCapacity;
        queue    = new T[capacity];
    }

    public T PeekFront()
    {
        if ( count == 0 )
            throw new Exception( "Cannot peek with a count of 0" );

        return queue[GetArrayIndex( 0 )];
    }

    public T PopFront()
    {
        if ( count == 0 )
            throw new Exception( "Cannot pop with a count of 0" );

        int index = GetArrayIndex( 0 );
        T item    = queue[index];
        // Clearing the slot drops the array's reference to the popped item.
        queue[index] = default( T );

        // The front moves forward one slot, wrapping from capacity - 1 back to 0.
        pos = ( pos + 1 ) % capacity;
        count--;

        return item;
    }

    public T PeekBack()
    {
        if ( count == 0 )
            throw new Exception( "Cannot peek with a count of 0" );

        return queue[GetArrayIndex( count - 1 )];
    }

    public T PopBack()
    {
        if ( count == 0 )
            throw new Exception( "Cannot pop with a count of 0" );

        int index    = GetArrayIndex( count - 1 );
        T item       = queue[index];
        queue[index] = default( T );

        // Removing from the back only lowers count; pos stays where it is.
        count--;

        return item;
    }
    
    public void PushBack( T item )
    {
        // The check is count >= capacity - 1, so one slot always stays empty.
        if ( count >= capacity - 1 )
            throw new Exception( "Max capacity reached" );

        // count goes up first so that GetArrayIndex accepts the new last index.
        count++;
        queue[GetArrayIndex( count - 1 )] = item;
    }

    public void PushFront( T item )
    {
        if ( count >= capacity - 1 )
            throw new Exception( "Max capacity reached" );

        // The front moves one slot back, wrapping from 0 to capacity - 1, and the new item takes
        // that slot.
        pos--;
        if ( pos < 0 )
            pos = capacity - 1;
        
        count++;
        queue[GetArrayIndex( 0 )] = item;
    }

    //------------------------------------------
    // Private Functions
    //------------------------------------------
    private int GetArrayIndex( int pElementIndex )
    {
        if ( pElementIndex < 0 )
            throw new Exception( "pElementIndex can't be negative" );

        if ( pElementIndex >= count )
            throw new Exception( string.Format( "ElementIndex {0} is greater than TrackQueue Count {1}", pElementIndex, count ) );

        // With capacity 16 and pos 14, element 3 maps to (14 + 3) % 16 = 1.
        return ((pos + pElementIndex) % capacity);
    }

    public T this[int pElementIndex] 
    {
        get { return queue[GetArrayIndex(pElementIndex)]; }
        private set { queue[GetArrayIndex(pElementIndex)] = value; }
    }

    public void Insert(int pElementIndex, T pItem) 
    {
        if ( count >= capacity - 1 )
            throw new Exception( "Max capacity reached" );

        // count goes up first. The loop then copies items one place toward the back, from the end
        // down to just past pElementIndex, which frees that index: A B C with an insert at 1 gives
        // A X B C.
        count++;

        // Shift all up to insert
        for(int i = count; --i > pElementIndex;)
            this[i] = this[i-1]; 

        this[pElementIndex] = pItem;
    }

    public void Swap( int pElementIndexA, int pElementIndexB )
    {
        int indexA = GetArrayIndex( pElementIndexA );
        int indexB = GetArrayIndex( pElementIndexB );

        T tmp      = queue[indexA];
        queue[indexA] = queue[indexB];
        queue[indexB] = tmp;
    }

    /// <summary>
    /// This returns the first element index whose item Equals pItem, or -1. Stored items must be
    /// non-null for Equals to be called.
    /// </summary>
    public int IndexOf(T pItem) 
    { 
        // Naive linear search
        for ( int i = 0; i < count; i++ )
            if( this[i].Equals( pItem ) )
                return i;
            
        return -1;
    }

    public void Move(int pElementIndexFrom, int pElementIndexTo) 
    {
        // Items in between shift one place toward the front, then the moved item lands at the
        // target: moving 0 to 2 in A B C gives B C A.
        if (pElementIndexFrom < pElementIndexTo) 
        {
            T item = this[pElementIndexFrom];
            for (int i = pElementIndexFrom; i < pElementIndexTo; i++) {
                this[i] = this[i+1];
            }
            this[pElementIndexTo] = item;
        } 
        else if (pElementIndexFrom > pElementIndexTo) 
        {
            T item = this[pElementIndexFrom];
            for (int i = pElementIndexFrom; i > pElementIndexTo; i--) {
                this[i] = this[i-1];
            }
            this[pElementIndexTo] = item;
        }
    }
    
    public void Clear()
    {
        // Every slot is reset, not just the live ones, and pos returns to 0.
        for ( int i = 0; i < queue.Length; i++ )
            queue[i] = default( T );

        count = 0;
        pos   = 0;
    }
}
