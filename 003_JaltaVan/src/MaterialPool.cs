using UnityEngine;
using System.Collections.Generic;

public class MaterialPool : System.IDisposable
{
	private int position;
	private List<Material> pool = new List<Material>();

	public MaterialPool( int pSize )
	{
		SetSize( pSize );
	}

	/// <summary>
	/// Gets the next material available in the pool.
	/// Returns null if it runs out of materials!
	/// </summary>
	/// <returns>The next.</returns>
	public Material GetNext()
	{
		if ( position == pool.Count )
		{
			return null;
		}

		return pool[position++];
	}

	public Material GetNextAndCopyFrom( Material pMaterialToCopy )
	{
		var mat = GetNext();
		if ( mat != null )
		{
			mat.CopyPropertiesFromMaterial( pMaterialToCopy );
			mat.shader = pMaterialToCopy.shader;
		}
		return mat;
	}

	/// <summary>
	/// Change number of materials available in pool.
	/// </summary>
	public int size
	{
		set
		{
			SetSize( value );
		}

		get
		{
			return pool.Count;
		}
	}

	/// <summary>
	/// How many materials have been taken from the pool.
	/// </summary>
	/// <value>The number taken.</value>
	public int numberTaken
	{
		get
		{
			return position;
		}
	}

	/// <summary>
	/// How many materials are left in the pool?
	/// </summary>
	/// <value>The number remaining.</value>
	public int numberRemaining
	{
		get
		{
			return pool.Count - position;
		}
	}

	/// <summary>
	/// Return all materials previously given out back to the pool.
	/// </summary>
	public void ReturnAllMaterialsToPool()
	{
		position = 0;
	}

	/// <summary>
	/// Removes all materials and resets size to 0;
	/// </summary>
	public void Dispose()
	{
		SetSize( 0 );
	}

	/// <summary>
	/// Resize the pool
	/// </summary>
	private void SetSize( int pSize )
	{
		while ( pool.Count > pSize )
		{
			DestroyUniversal( pool[pool.Count - 1] );
			pool.RemoveAt( pool.Count - 1 );
		}
		while ( pool.Count < pSize )
		{
			// used to use null materials - but InitialPass always adds values to the queues
			// and Graphics.SetRenderTarget causes an error if a null material is added
			pool.Add( new Material( Shader.Find("Diffuse") ) );
		}
	}

	private void DestroyUniversal( Object pTarget )
	{
		if ( Application.isPlaying )
		{
			UnityEngine.Object.Destroy( pTarget );
		}
		else
		{
			UnityEngine.Object.DestroyImmediate( pTarget );
		}
	}
}
