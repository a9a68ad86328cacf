using UnityEngine;
using System;

namespace Blunt
{
	//generic functions that do not belong to specific categories
	namespace Utils
	{
		// Class which provides a shared source of randomization, guarded by a lock.
		public class SafeSystemRandom
		{
			/// <summary>
			/// System.Random is not thread-safe, so every call is made inside the lock.
			/// </summary>
			private static System.Random r = new System.Random();

			public static	float getNextFloat()
			{
				return (float)getNextDouble();
			}

			public static	double getNextDouble()
			{
				lock ( r ) return r.NextDouble();
			}

			public static	int getNextInteger()
			{
				// The upper bound is exclusive, so Int32.MaxValue is never returned.
				lock ( r ) return r.Next( Int32.MinValue, Int32.MaxValue );
			}
		}

		// Class for much quicker random number generation.
		public class CheapRandom
		{
			private int		seed;

			public CheapRandom( int s = 0 )
			{
				if ( s == 0 )
				{
					// A zero seed would stay zero forever, since 0 * 16807 is 0.
					while( ( seed = Utils.SafeSystemRandom.getNextInteger() ) == 0 ) {} // Loop until number is found.
				}
				else
				{
					seed = s;
				}
			}

			public float random01()
			{
				seed *= 16807;
			
				// The sign bit is masked off and the result scaled by about 1/2^31, giving 0..1.
				// Example: seed 1 becomes 16807, which gives about 7.8e-6.
				return (float)( seed & 0x7FFFFFFF ) * 4.656613e-10f;
			}

			public float random11()
			{
				seed *= 16807;
		
				// Keeping the sign gives -1..1.
				return (float)seed * 4.656613e-10f;
			}

			public int randomRange( int min, int max )
			{
				// Generate RNs
				float random = random01();
	
				// Rounding gives the endpoints half the share of the values between them. Example:
				// 0..2 gives 0 when r < 0.25, 1 up to 0.75, and 2 above that.
				return Mathf.RoundToInt( min + ( ( max - min ) * random ) );
			}

			/// <summary>
			/// The chances should add up to 1. If r falls past them all, index 0 is returned.
			/// Example: chances {0.2, 0.8} with r 0.5 give 1.
			/// </summary>
			public int chooseFromChances( float[] chances )
			{
				float random = random01();
			
				for ( int i = 0; i < chances.Length; i++ )
				{
					if ( random < chances[i] ) return i;
				
					random -= chances[i];
				}

				return 0;
			}

			public int chooseFromChancesUnnormalized( float[] chances )
			{
				float sum = 0f;
			
				for ( int i = 0; i < chances.Length; i++ )
				{
					sum += chances[i];
				}
			
				// Scaling r by the sum means the weights do not have to add up to 1.
				float random = random01() * sum;
			
				for ( int i = 0; i < chances.Length; i++ )
				{
					if ( random < chances[i] ) return i;
				
					random -= chances[i];
				}
			
				return 0;
			}
		}
		
		// Class which guarantees execution a ratchet-style only once per time the instance has not been destroyed.
		public class Once
		{
			bool		instantiated;
			Action		action;
			
			public Once( Action a )
			{
				action = a;
			}
			
			public void fire()
			{
				if ( !instantiated )
				{
					instantiated = true;
					action();
				}
			}
			
			void reset()
			{
				instantiated = false;
			}
		}
	
		// Physics extensions to allow for extra functionality, such as new events.
		public class ExtendedPhysics : MonoBehaviour
		{
			private static	ExtendedPhysics	internalInstance = null;
			
			private bool	fixedUpdateExecuted = false;
			
			public static	Vector3 offscreenColliderPosition = new Vector3( -100, -100, -100 );

			public event	Action	lateFixedUpdateCallback;

			// Singleton instantiation of the core component that triggers the late fixed update and manages it.
			public static	ExtendedPhysics	instance()
			{
				if ( !internalInstance )
				{
					// A trigger with a kinematic body overlapping it as a child keeps
					// OnTriggerStay firing on every physics step.
					GameObject go = new GameObject("PhysicsProxyInstance");
					internalInstance = go.AddComponent<ExtendedPhysics>();
					internalInstance.gameObject.AddComponent<BoxCollider>().isTrigger = true;
					
					GameObject o = new GameObject("PhysicsProxyCollider");
					o.AddComponent<BoxCollider>();
					o.AddComponent<Rigidbody>();
					o.rigidbody.isKinematic = true;
					o.GetComponent<Transform>().parent = internalInstance.GetComponent<Transform>().transform;
					o.GetComponent<Transform>().position = internalInstance.GetComponent<Transform>().position;
				}

				return internalInstance;
			}

			private void FixedUpdate()
			{
				fixedUpdateExecuted = true;
			}

			private void OnTriggerStay()
			{
				// The flag makes repeated trigger callbacks in the same step raise the event only
				// once.
				if ( fixedUpdateExecuted )
				{
					fixedUpdateExecuted = false;

					if ( lateFixedUpdateCallback != null )
					{
						lateFixedUpdateCallback();
					}
				}
			}
		}
	};
}
