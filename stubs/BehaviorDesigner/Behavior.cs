// Stand-in for Behavior Designer's Behavior component: runs its task each frame and holds the shared variables and named events.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	/// <summary>
	/// The task's shared-variable fields are linked, when the behaviour starts, to the variables named
	/// like the fields (the links that Behavior Designer's editor stores); a field left unlinked and
	/// unset gets a variable of its own.
	/// </summary>
	public class Behavior : MonoBehaviour
	{
		private readonly Dictionary<string, SharedVariable> m_variables = new Dictionary<string, SharedVariable>();
		private readonly Dictionary<string, List<System.Action>> m_events = new Dictionary<string, List<System.Action>>();
		private Task m_task;
		private bool m_awake;

		public bool restartWhenComplete;

		public TaskStatus ExecutionStatus { get; private set; }

		public Task task
		{
			get { return m_task; }
			set
			{
				m_task = value;
				m_task.Owner = this;
				m_awake = false;
				ExecutionStatus = TaskStatus.Inactive;
			}
		}

		public void SetVariable( string name, SharedVariable item )
		{
			item.Name = name;
			m_variables[name] = item;
		}

		public SharedVariable GetVariable( string name )
		{
			SharedVariable item;
			return m_variables.TryGetValue( name, out item ) ? item : null;
		}

		public void RegisterEvent( string name, System.Action handler )
		{
			List<System.Action> handlers;
			if( !m_events.TryGetValue( name, out handlers ) )
			{
				m_events[name] = handlers = new List<System.Action>();
			}
			handlers.Add( handler );
		}

		public void UnregisterEvent( string name, System.Action handler )
		{
			List<System.Action> handlers;
			if( m_events.TryGetValue( name, out handlers ) )
			{
				handlers.Remove( handler );
			}
		}

		public void SendEvent( string name )
		{
			List<System.Action> handlers;
			if( m_events.TryGetValue( name, out handlers ) )
			{
				foreach( var handler in handlers.ToArray() )
				{
					handler();
				}
			}
		}

		/// <summary>
		/// Runs the one task straight from this component's Update. Behavior Designer instead ticks
		/// a whole tree of tasks through its BehaviorManager.
		/// </summary>
		private void Update()
		{
			if( m_task == null )
			{
				return;
			}
			if( !m_awake )
			{
				m_awake = true;
				LinkVariables();
				m_task.OnAwake();
			}
			if( ExecutionStatus != TaskStatus.Running )
			{
				if( ExecutionStatus != TaskStatus.Inactive && !restartWhenComplete )
				{
					return;
				}
				m_task.OnStart();
			}

			ExecutionStatus = m_task.OnUpdate();
			if( ExecutionStatus != TaskStatus.Running )
			{
				m_task.OnEnd();
				m_task.OnBehaviorComplete();
			}
		}

		private void LinkVariables()
		{
			for( var type = m_task.GetType(); type != typeof( Task ); type = type.BaseType )
			{
				foreach( var field in type.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
				{
					if( !typeof( SharedVariable ).IsAssignableFrom( field.FieldType ) )
					{
						continue;
					}
					SharedVariable item;
					if( m_variables.TryGetValue( field.Name, out item ) )
					{
						field.SetValue( m_task, item );
					}
					else if( field.GetValue( m_task ) == null )
					{
						field.SetValue( m_task, Activator.CreateInstance( field.FieldType ) );
					}
				}
			}
		}
	}
}
