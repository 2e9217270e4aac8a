/*
 * Moves a boss model along a straight local z path from this transform, bent by x and y offset
 * curves. Initialise resets the travelled distance and teleports the collision body. Each Update
 * advances the distance by speed and places the model, and each FixedUpdate moves the Rigidbody to
 * the same pose. Reaching maxDistance calls Finish, which invokes the callback passed to
 * Initialise.
 */
using UnityEngine;

public class BossWalkerController : MonoBehaviour
{
	[System.Flags]
	public enum UpdateFlags
	{
		Model				= 0,
		CollisionMove		= 1 << 0,
		CollisionTeleport	= 1 << 1
	}

	public const float maxOffsetX = 1.5f;
	public const float maxOffsetY = 15;	

	public Transform model;
	public Rigidbody collision;

	public float speed  = 0.0f;
	public float maxDistance = 0.0f;

	public Vector2 offsetPos = Vector2.zero;
	public Vector3 offsetRot = Vector3.zero;

	[HideInInspector]
	public AnimationCurve xOffsetCurve;
	[HideInInspector]
	public AnimationCurve yOffsetCurve;

	public bool useOffsetCurveRot = true;

	protected float totalDistanceTravelled = 0.0f;

	System.Action<BossWalkerController> OnMaxDistanceReached = null;

	private ICurvyBaked GetCachedSpline(TrackRefSpline spline)
	{
		return spline.owner.owner.GetCachedSpline(spline);
	}

	void OnDrawGizmos()
	{
		DrawGizmos( false );
	}

	void OnDrawGizmosSelected()
	{
		DrawGizmos( true );
	}

	/// <summary>
	/// Editor preview of the path, using the same curve maths as UpdatePositions but always on the
	/// positive z side. The step after sample i is i/lineCount, so with maxDistance 1 the samples
	/// sit at 0, 0, 0.1, 0.3, 0.6 and so on.
	/// </summary>
	private void DrawGizmos( bool selected )
	{
		if( maxDistance <= 0 )
		{
			return;
		}

		float distanceTravelled = 0;
		int lineCount = (int)(maxDistance * 10);
		Vector3 prevPos = Vector3.zero;

		for(  int lineIter = 0; lineIter <= lineCount; ++lineIter  )
		{
			Vector2 offset = Vector2.zero;
			Quaternion offsetQuat;

			TrackSplineWalker.GetCurvePosRot( xOffsetCurve, yOffsetCurve, distanceTravelled, maxDistance, speed > 0, out offset, out offsetQuat );

			Vector3 localOffset = offset + offsetPos;
			Quaternion localRotOffset	= Quaternion.Euler( offsetRot );
			if( useOffsetCurveRot )
				localRotOffset = offsetQuat * localRotOffset;

			Vector3 position = transform.TransformPoint(new Vector3( 0, 0, distanceTravelled ) + localOffset);

			if( lineIter > 0 )
			{
				Gizmos.DrawLine( prevPos, position );
			}

			float direction = Mathf.Abs( speed ) / speed;

			float dieBit = direction * (float)lineIter / (float)lineCount;

			distanceTravelled += Mathf.Abs( dieBit );
			prevPos = position;
		}
	}
	
        /// <summary>
        /// Places the collision transform directly rather than through the Rigidbody, so the body
        /// starts at the path start instead of moving there.
        /// </summary>
        public virtual void Initialise( float pMaxDistance, System.Action<BossWalkerController> pOnMaxDistanceReached )
	{
		totalDistanceTravelled = 0.0f;
		maxDistance = pMaxDistance;
		OnMaxDistanceReached = pOnMaxDistanceReached;

		UpdateDistance( 0.0f );
		UpdatePositions( UpdateFlags.CollisionTeleport );
	}

	public virtual void Update()
	{		
		if( maxDistance < 0 ) maxDistance = 0;

		UpdateDistance( Time.deltaTime );
		UpdatePositions( UpdateFlags.Model );
	}
	
	public void FixedUpdate()
	{
		UpdatePositions( UpdateFlags.CollisionMove );
	}

	public virtual void Finish()
	{
		OnMaxDistanceReached.Invoke( this );
	}
	
        /// <summary>
        /// A speed of zero or below mirrors the walk to negative z and turns the pose 180 degrees
        /// about y. The model is always placed. The flags decide whether the collision body is
        /// teleported, moved through MovePosition and MoveRotation, or left alone, so Update moves
        /// only the model.
        /// </summary>
        private void UpdatePositions( UpdateFlags flags )
	{
		Vector2 offset = Vector2.zero;
		Quaternion offsetQuat;

        TrackSplineWalker.GetCurvePosRot(xOffsetCurve, yOffsetCurve, totalDistanceTravelled, maxDistance, speed > 0, out offset, out offsetQuat);

        Quaternion rotDir           = speed > 0 ? Quaternion.identity : Quaternion.Euler( 0, 180, 0 );

        offset  += offsetPos;

        Quaternion localRotOffset   = Quaternion.Euler( offsetRot );
        localRotOffset = offsetQuat * localRotOffset * rotDir;

        Vector3 position = transform.TransformPoint((speed > 0 ? new Vector3(0, 0, totalDistanceTravelled) : new Vector3(0, 0, -totalDistanceTravelled)) + (Vector3)offset);
        Quaternion rotation = transform.rotation * localRotOffset;

		model.position = position;
		model.rotation = rotation;
		
		if( ( flags &  UpdateFlags.CollisionTeleport ) == UpdateFlags.CollisionTeleport )
		{
			Transform collTransform = collision.transform; //< optimized
			collTransform.position = position;
			collTransform.rotation = rotation;
		}
		else if(( flags & UpdateFlags.CollisionMove ) == UpdateFlags.CollisionMove )
		{
			collision.MovePosition( position );
			collision.MoveRotation( rotation );
		}
	}

	/// <summary>
	/// Advances by |speed| times timeDelta and clamps at maxDistance. For example, with maxDistance
	/// 10, travelled 9.8, speed 5 and delta 0.1, the step is 0.5, which passes 10, so travelled
	/// becomes 10 and Finish runs if a callback is set. Later calls return early, so this path
	/// calls Finish at most once unless maxDistance is raised or Initialise runs again.
	/// </summary>
	public void UpdateDistance( float timeDelta )
	{		
		if( totalDistanceTravelled >= maxDistance )
		{
			return;
		}

		bool reachedMax = false;

		float distance = timeDelta * Mathf.Abs( speed );

		if( totalDistanceTravelled + Mathf.Abs( distance ) >= maxDistance )
		{
			distance = maxDistance - totalDistanceTravelled;
			totalDistanceTravelled = maxDistance;
			reachedMax = true;
		}
		else
		{
			totalDistanceTravelled += distance;
		}

		if( reachedMax && OnMaxDistanceReached != null )
		{
			Finish();
		}
	}
}
