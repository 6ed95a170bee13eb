/*
 * Spawns a particle prefab at a position with identity rotation and schedules its removal using
 * the root's particle system, or else a child's.
 */
using UnityEngine;

namespace pellavel
{
	public static class Particles
	{
		public static void EmitParticles( GameObject particlesPrefab,
										  Vector3 pos )
		{
			if ( !particlesPrefab )
				return;

			InstantiateParticles( particlesPrefab, pos );
		}

		private static void InstantiateParticles( GameObject particles,
												  Vector3   pos )
		{
			if ( !particles )
				return;

			GameObject obj = GameObject.Instantiate( particles, pos, Quaternion.identity );

			if ( !obj )
				return;

			var particleSystem = obj.GetComponent<ParticleSystem>();

			if ( !particleSystem )
				particleSystem = obj.GetComponentInChildren<ParticleSystem>();

			// The delay is main.duration, e.g. a 2 second system is destroyed 2 seconds after
			// spawning; with no system the instance is removed at once.
			if ( particleSystem )
				GameObject.Destroy( obj, particleSystem.main.duration );
			else
			{
				LOG.Error( "unable to find particle system in " + obj.name );
				GameObject.Destroy( obj );
			}
		}
	}
}
