using UnityEngine;

public class SceneTransposer : MonoBehaviour
{
	public Transform focusObject;                              // Objects manually place to act as a center of focus
	public Transform gameSceneRoot;                            // Holds all of the objects in the scene including the objects within it that are manually placed for inspection that should be repostioned by the transposer
	[Range(50f, 10000f)] public float relocationDistance = 50f;     	   // Used as the distance at which point the game scene objects and children are repositioned near the center focus

	private ParticleSystem.Particle[]   worldSpaceParticles;           // Used to move transpose the particles if they are worldspace

	// Use this for initialization
	void Start () 
	{
		worldSpaceParticles     = new ParticleSystem.Particle[ 16384 ];
	}

	// Update is called once per frame
	void Update () 
	{
		if( focusObject != null && gameSceneRoot != null )
		{
			if( focusObject.localPosition.magnitude >= relocationDistance )
			{
				ExecuteMove( -focusObject.localPosition );
			}
		}
	}

	private void ExecuteMove( Vector3 delta )
	{
		for( int c = 0; c < gameSceneRoot.childCount; c++ )
		{
			Transform child = gameSceneRoot.GetChild( c );
			
			if( child.GetComponent< Rigidbody >() != null )
			{
				child.GetComponent< Rigidbody >().MovePosition( child.GetComponent< Rigidbody >().position + delta );
			}
			
			child.localPosition += delta;
			MoveWorldSpaceParticles( child, delta );
		}
	}

	private void MoveWorldSpaceParticles( Transform node, Vector3 delta )
	{
		ParticleSystem system = node.GetComponent< ParticleSystem >();
		
		if( system != null )
		{
            if( system.simulationSpace == ParticleSystemSimulationSpace.World )
            {
                int particleCount = system.GetParticles( worldSpaceParticles );

				Debug.Log( "Particle relocation count: " + particleCount );
                for( int p = 0; p < particleCount; p++ )
                {
                    worldSpaceParticles[ p ].position += delta;
                }

                system.SetParticles( worldSpaceParticles, particleCount );
            }
		}
		
		for( int i = 0; i < node.childCount; i++ )
		{
			MoveWorldSpaceParticles( node.GetChild( i ), delta );
		}
	}
}
