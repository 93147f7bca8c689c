using System;
using System.Collections.Generic;
using System.Drawing;

using ModbusCommander.Plugins;
using NCalc;
 
namespace ModbusCommander
{
	internal class TypeCastExpressionPlugin : ExpressionPlugin
	{
		public Bitmap Icon
		{
			get
			{
				return null;
			}
		}

		public string Name
		{
			get
			{
				return "Type Casting Expressions";
			}
		}

		public List<IPluginOperation> Operations
		{
			get
			{
				return new List<IPluginOperation>(1);
			}
		}

		public List<IExpressionPluginFunction> Functions
		{
			get
			{
				// A new list and new function objects are built on every access.
				return new List<IExpressionPluginFunction>() { new TypeCastExpressionFunction<UInt16>("ToUShort"),
															   new TypeCastExpressionFunction<UInt32>("ToUInt"),
															   new TypeCastExpressionFunction<Int16>("ToShort"),
														       new TypeCastExpressionFunction<Int32>("ToInt"),
															   new TypeCastExpressionFunction<float>("ToFloat"),
															   new TypeCastExpressionFunction<double>("ToDouble"),
															   new TypeCastExpressionFunction<string>("ToString")
															 };
			}
		}
	}

	/// <summary>
	/// Represents a function that converts its argument to a given type
	/// </summary>
	internal class TypeCastExpressionFunction<T> : IExpressionPluginFunction
	{
		/// <summary>
		/// Gets the name of this function
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Creates a new type cast expression function class
		/// </summary>
		/// <param name="name">The name of the function.</param>
		public TypeCastExpressionFunction(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Calculates an expression  that converts a value to a give type
		/// </summary>
		/// <param name="args">The arguments</param>
		public void Evaluate(FunctionArgs args)
		{
			// Only the first parameter is evaluated and any others are ignored. A value out of
			// range for T throws, e.g. ToUShort(70000) raises OverflowException from
			// Convert.ChangeType.
			args.Result = Convert.ChangeType(args.Parameters[0].Evaluate(), typeof(T));
		}
	}
}
