/*
 * Builds a table of actions indexed by ProcessorName by reflecting over the public methods of the
 * given static classes and objects. Each method that carries ProcessorMakerAttribute is invoked
 * with the query executor and returns the action. Whether a processor is accepted or required
 * depends on the flags of the ProcessorConditionAttribute on its enum member, intersected with
 * activeFlags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using ES;

namespace Common.Game
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class ProcessorConditionAttribute : Attribute
	{
		public ProcessorFlags Flags { get; private set; }

		public ProcessorConditionAttribute(ProcessorFlags flags)
		{
			Flags = flags;
		}
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public class ProcessorMakerAttribute : Attribute
	{
		public ProcessorName Name { get; private set; }

		public ProcessorMakerAttribute(ProcessorName name)
		{
			Name = name;
		}
	}

	public class Processors<S>
	{
		public Action<S>[] actions;

		public Processors(
			Type[] staticClasses,
			object[] processorObjects,
			QueryExecutor queryExecutor,
			ProcessorFlags activeFlags)
		{
			// The array has one slot per value from 0 to the largest enum value. For example,
			// values 0 to 7 give 8 slots, and slots for unused values stay null.
			actions = new Action<S>[(int)Enum.GetValues(typeof(ProcessorName)).Cast<int>().Max() + 1];

			foreach (var t in staticClasses)
			{
				foreach (var m in t.GetMethods())
				{
					// A null target invokes the static maker method.
					SetAction(actions, null, m, queryExecutor, activeFlags);
				}
			}
			foreach (object c in processorObjects)
			{
				foreach (var m in c.GetType().GetMethods())
				{
					SetAction(actions, c, m, queryExecutor, activeFlags);
				}
			}

			foreach (var p in Enum.GetValues(typeof(ProcessorName)))
			{
				var pName = (ProcessorName)p;
				// Every processor whose flags overlap activeFlags must have received an action, or
				// construction fails.
				if ((GetProcessorFlags(pName) & activeFlags) != 0 && actions[(int)pName] == null)
				{
					throw new NotImplementedException("Processor " + pName + " is missing");
				}
			}

		}

		private static void SetAction(
			Action<S>[] actions, object o, MethodInfo method,
			QueryExecutor queryExecutor, ProcessorFlags activeFlags)
		{
			var attribute =
				 (ProcessorMakerAttribute)method.GetCustomAttributes(typeof(ProcessorMakerAttribute), true)
					 .FirstOrDefault();
			if (attribute == null)
			{
				return;
			}

			var flags = GetProcessorFlags(attribute.Name);
			// Inactive processors are skipped before the duplicate check, so makers for inactive
			// names may repeat.
			if ((flags & activeFlags) == 0)
			{
				return;
			}

			if (actions[(int)attribute.Name] != null)
			{
				throw new Exception("Multiple processors for " + attribute.Name);
			}

			// The maker's return value is cast to Action<S>. A return value of another type throws
			// InvalidCastException.
			var a = (Action<S>) method.Invoke(o, new object[] { queryExecutor });
			actions[(int)attribute.Name] = a;
		}

		private static ProcessorFlags GetProcessorFlags(ProcessorName p)
		{
			var info = typeof(ProcessorName).GetMember(p.ToString())[0];
			// The indexing assumes that every ProcessorName member has a
			// ProcessorConditionAttribute.
			var attribute = (ProcessorConditionAttribute)info.GetCustomAttributes(typeof(ProcessorConditionAttribute), false)[0];
			return attribute.Flags;
		}

		public string List()
		{
			var s = new StringBuilder();
			s.Append("[");
			for (int i = 0; i < actions.Length; i++)
			{
				var p = (ProcessorName)i;
				var methodName = "";
				if (actions[i] != null) {
					methodName = actions[i].Method.Name;
				}
				// Each slot becomes one entry listing its name, its flags and the method name
				// behind its action, or an empty action name.
				s.Append("{name:'" + p + "',flags:'" + GetProcessorFlags(p)+ "',action:'" + methodName + "'},\n");
			}
			s.Append("]\n");
			return s.ToString();
		}
	}

	public class DataPackerGame : DataPacker
	{
		/// <summary>
		/// This hides the base Init. Component packers and comparers are set up only when IL
		/// generation is requested.
		/// </summary>
		public static new void Init(bool generateIL = true)
		{
			DataPacker.InitPackers(generateIL);
			if (generateIL)
			{
				DataPacker.InitComponentPackersAndComparers();
			}
		}
	}
}
