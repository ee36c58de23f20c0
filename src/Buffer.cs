/*
 * Bounded list that drops its oldest element to make room. With maxBufferSize 3 holding A, B, C,
 * adding D removes A and leaves B, C, D, so index 0 is always the oldest element.
 */
using System;
using System.Collections.Generic;

namespace Reptile
{
	public class Buffer<T>
	{
    	private int maxBufferSize;
		
    	private List<T> buffer;
    	
		public int BufferSize { get { return buffer.Count; } }

    	public Buffer(int maxBufferSize)
		{
			this.maxBufferSize = maxBufferSize;
			
			buffer = new List<T>();
		}

    	public void Dispose()
		{
			buffer.Clear();
			buffer = null;
		}

    	public void AddElement(T element)
		{
			HoldBufferSize();

			AddElementToBuffer(element);
		}

		private void HoldBufferSize()
		{
			if (buffer.Count >= maxBufferSize)
			{
				RemoveFirstElementFromBuffer();
			}
		}

    	private void AddElementToBuffer(T element)
    	{
	    	buffer.Add(element);
    	}

    	private void RemoveFirstElementFromBuffer()
    	{
	    	buffer.RemoveAt(0);
    	}

    	/// <summary>
    	/// The index must be from 0 to BufferSize minus 1; List indexing throws otherwise.
    	/// </summary>
    	public T GetElementFromTextBuffer(int index)
		{
			return buffer[index];
		}
	}
}
