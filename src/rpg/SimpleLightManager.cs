/*
 * Drives a fixed set of 12 shader light slots through global properties named _Light{i}Pos and
 * _Light{i}Color. Slot 0 belongs to the single non-ranged light. Slots 1 to 11 take the ranged
 * lights that rank best by camera distance minus range. Reinit has to run before ManualUpdate or
 * SwitchOffAllLights, because it resolves the property IDs those methods index. AddLight and
 * RemoveLight maintain the light list, and ManualUpdate re-sorts it each call and rewrites every
 * slot from 1 upward.
 */
using System.Collections.Generic;
using pellavel;
using UnityEngine;

namespace rpg
{

    public class SimpleLightManager
    {

        /// <summary>
        /// The only non-ranged light; when set, ManualUpdate writes it to slot 0.
        /// </summary>
        private SLData m_light = null;
        private const int LIGHT_COUNT = 12;
        private int[] m_lightPosIDs = null;
        private int[] m_lightColorIDs = null;

        /// <summary>
        /// Static because Compare is static and handed to List.Sort; it holds the camera position
        /// for the sort in progress.
        /// </summary>
        private static Vector3 m_camPos;
        private List<SLData> m_rangedLights = new List<SLData>();

        private class SLData
        {
            public SimpleLight light;
            public SimpleLightRanged lightRanged;
            public bool ranged;
            public float range;
            public Transform transform;
        }
        
        /// <summary>
        /// Leaves m_light in place but empties the ranged list, so ranged lights have to be added
        /// again after this call.
        /// </summary>
        public void Reinit()
        {
            m_lightPosIDs = new int[LIGHT_COUNT];
            m_lightColorIDs = new int[LIGHT_COUNT];
            
            for (int i = 0; i < LIGHT_COUNT; i++)
            {
                // For example, i = 3 gives the properties _Light3Pos and _Light3Color.
                string lightName = "_Light" + i;
                m_lightPosIDs[i] = Shader.PropertyToID( lightName + "Pos" );
                m_lightColorIDs[i] = Shader.PropertyToID( lightName + "Color" );
                Shader.SetGlobalColor( m_lightColorIDs[i], Color.black );
            }
            m_rangedLights.Clear();
        }


        public void AddLight( SimpleLight l )
        {
            if( !l ) return;
            // A light that is already registered, whether ranged or not, is ignored, so repeated
            // adds do not create duplicate slots.
            if( m_light != null  &&  m_light.light == l ) return;
            foreach( SLData d in m_rangedLights )
            {
                if( d.light == l )
                {
                    return;
                }
            }
            AddLightInt( l );
        }

        private void AddLightInt( SimpleLight l )
        {
            SimpleLightRanged lr = l as SimpleLightRanged;
            if( lr )
            {
                SLData d = new SLData();
                d.light = lr;
                d.lightRanged = lr;
                d.ranged = true;
                d.range = lr._Range;
                d.transform = lr.transform;
                m_rangedLights.Add( d );
            }
            else if( m_light != null )
            {
                // A second non-ranged light is not stored; only the first one keeps slot 0.
                LOG.Warning( "more then one non-ranged light found" );
            }
            else
            {
                m_light = new SLData();
                m_light.light = l;
                m_light.transform = l.transform;
            }
        }

        public void RemoveLight( SimpleLight l )
        {
            if( !l ) return;
            if( m_light != null  &&  m_light.light == l ) { m_light = null; return; }
            for( int i=0, c=m_rangedLights.Count; i<c; i++ )
            {
                if( m_rangedLights[i].light != l ) continue;
                // Only the first match is removed. The break also matters because c was fixed
                // before the list shrank.
                m_rangedLights.RemoveAt( i );
                break;
            }
        }

        public void SwitchOffAllLights()
        {
            for( int i=0; i<LIGHT_COUNT; i++ )
            {
                Shader.SetGlobalColor( m_lightColorIDs[i], Color.black );
                Shader.SetGlobalVector( m_lightPosIDs[i], Vector4.zero );
            }
        }

        
        public void ManualUpdate( Vector3 cameraPos )
        {
            m_camPos = cameraPos;
            m_rangedLights.Sort( Compare );
            if( m_light != null  ) SetLight( m_light, 0 );
            // With 15 ranged lights, toShow is 11 and fills slots 1 to 11. With 3 lights, slots 1
            // to 3 are filled and the loop below blanks slots 4 to 11.
            int toShow = Mathf.Min( m_rangedLights.Count, LIGHT_COUNT-1 );
            for( int i=0; i<toShow; i++ )
            {
                SetLight( m_rangedLights[i], i + 1 );
            }

            // Starts at toShow + 1 because slots 1 to toShow were just written and slot 0 is
            // reserved for m_light.
            for( int i=toShow + 1; i<LIGHT_COUNT; i++ )
            {
                SwitchOffLight( i );
            }
        }


        private void SetLight( SLData d, int index )
        {
            if (!d.light.on)
            {
                SwitchOffLight( index );
                return;
            }

            // The Vector3 converts to a Vector4 with w = 0, which is what a non-ranged light
            // sends.
            Vector4 lpos = d.transform.position;
            if (d.ranged)
            {
                float range = d.lightRanged._Range;
                float rangeSqr = range * range;
                // Range 5 gives w = 1/25 = 0.04. The range is read live here, while sorting uses
                // the value cached when the light was added.
                lpos.w = 1.0f / rangeSqr;
            }
            
            Shader.SetGlobalVector( m_lightPosIDs[index], lpos );
            Color c = d.light.color * d.light.intensity;
            Shader.SetGlobalColor( m_lightColorIDs[index], c );
        }

        private void SwitchOffLight( int index )
        {
            Shader.SetGlobalColor( m_lightColorIDs[index], Color.black );
            Shader.SetGlobalVector( m_lightPosIDs[index], Vector4.zero );
        }
        
        private static int Compare( SLData d1, SLData d2 )
        {
            if( d1.light.on != d2.light.on )
            {
                // Lights that are on sort ahead of lights that are off, so off lights fall past
                // the 11 visible slots first.
                return d1.light.on ? -1 : 1;
            }
            // A light 10 units away with range 8 scores 2 and sorts before a light 4 units away
            // with range 1, which scores 3.
            float dist1 = ( d1.transform.position - m_camPos ).magnitude - d1.range;
            float dist2 = ( d2.transform.position - m_camPos ).magnitude - d2.range;
            if( dist1 < dist2 ) return -1;
            if( dist1 > dist2 ) return 1;
            return 0;
        }
        
    }
}
