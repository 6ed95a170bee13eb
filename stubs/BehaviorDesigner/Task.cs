// Stand-in for Behavior Designer's task classes (BehaviorDesigner.Runtime.Tasks): a task hosted by a Behavior.
using System;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus
	{
		Inactive,
		Failure,
		Success,
		Running
	}

	public abstract class Task
	{
		public Behavior Owner { get; internal set; }

		protected GameObject gameObject { get { return Owner.gameObject; } }

		protected Transform transform { get { return Owner.transform; } }

		protected T GetComponent<T>() where T : Component
		{
			return Owner.GetComponent<T>();
		}

		public virtual void OnAwake()
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual TaskStatus OnUpdate()
		{
			return TaskStatus.Success;
		}

		public virtual void OnEnd()
		{
		}

		public virtual void OnBehaviorComplete()
		{
		}
	}

	public abstract class Action : Task
	{
	}

	[AttributeUsage( AttributeTargets.Class )]
	public class TaskCategoryAttribute : Attribute
	{
		public TaskCategoryAttribute( string category )
		{
			Category = category;
		}

		public string Category { get; }
	}

	[AttributeUsage( AttributeTargets.Field )]
	public class SharedRequiredAttribute : Attribute
	{
	}
}
