using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using ModbusCommander.Plugins;
using NCalc.Domain;

namespace ModbusCommander
{
    /// <summary>
    /// A read-only view of an NCalc expression. A function named by an encoder's ExpressionName,
    /// such as int(16), reads that encoder's ExpressionLength holding registers at the address and
    /// decodes them with it; the functions of the loaded expression plugins are called by name.
    /// </summary>
    [DataContract]
    public class ExpressionView : View
    {
        /// <summary>
        /// The loaded expression plugins, filled by MainForm.LoadPlugins.
        /// </summary>
        internal static readonly List<ExpressionPlugin> Plugins = new List<ExpressionPlugin>();

        [DataMember]
        public string Expression { get; set; }

        public ExpressionView(string expression, Point location, GenericViewEncoder encoder, string label)
            : base(location, encoder, label)
        {
            Expression = expression;
        }

        /// <summary>
        /// The dynamic format shows the result itself; another format shows it as that format
        /// would show it read from two registers.
        /// </summary>
        public override object UpdateData(DataBlockCollection data)
        {
            object result = Evaluate(data.GetData);
            if (Encoder is ViewEncoders.DynamicViewEncoder)
                return result;

            GenericViewEncoder writer = (GenericViewEncoder)Encoder.Clone();
            writer.ReadOnly = false;
            ushort[] words = new ushort[2];
            writer.EncodeObject(words, 0, 2, Convert.ToString(result));
            return Encoder.DecodeObject(words, 0, 2);
        }

        public override Exception GetException(DataBlockCollection data)
        {
            foreach (RegisterBlockDefinition block in RequiredRegisters())
            {
                Exception e = data.GetException(block);
                if (e != null)
                    return e;
            }
            return null;
        }

        /// <summary>
        /// The blocks of every encoder function call in the parsed expression, in every branch,
        /// whatever the registers hold. An expression that does not parse reads nothing.
        /// </summary>
        public override RegisterBlockDefinition[] RequiredRegisters()
        {
            RegisterCollector collector = new RegisterCollector();
            try
            {
                NCalc.Expression.Compile(DecimalText(), false).Accept(collector);
            }
            catch (Exception)
            {
            }
            return collector.Blocks.ToArray();
        }

        /// <summary>
        /// Addresses may be written in hexadecimal, as the program shows them; NCalc reads decimal
        /// numbers only, so "0x10" is given to it as "16".
        /// </summary>
        private string DecimalText()
        {
            return Regex.Replace(Expression, @"\b0[xX]([0-9A-Fa-f]+)\b", m => Convert.ToInt64(m.Groups[1].Value, 16).ToString());
        }

        /// <summary>
        /// The encoder whose ExpressionName is the function's name, or null.
        /// </summary>
        private static Type EncoderType(string name)
        {
            foreach (Type type in GenericViewEncoder.AvailableTypes)
                if (type.IsDefined(typeof(GenericViewEncoder.ExpressionNameAttribute), false) && GenericViewEncoder.ExpressionName(type) == name)
                    return type;
            return null;
        }

        private static RegisterBlockDefinition Block(Type encoderType, object address)
        {
            return new RegisterBlockDefinition(Convert.ToUInt16(address), GenericViewEncoder.ExpressionLength(encoderType), RegisterType.HoldingRegister);
        }

        /// <summary>
        /// Collects the block of each encoder function call in a parsed expression; the address
        /// is a constant.
        /// </summary>
        private class RegisterCollector : LogicalExpressionVisitor
        {
            public readonly List<RegisterBlockDefinition> Blocks = new List<RegisterBlockDefinition>();

            public override void Visit(LogicalExpression expression)
            {
            }

            public override void Visit(TernaryExpression expression)
            {
                expression.LeftExpression.Accept(this);
                expression.MiddleExpression.Accept(this);
                expression.RightExpression.Accept(this);
            }

            public override void Visit(BinaryExpression expression)
            {
                expression.LeftExpression.Accept(this);
                expression.RightExpression.Accept(this);
            }

            public override void Visit(UnaryExpression expression)
            {
                expression.Expression.Accept(this);
            }

            public override void Visit(ValueExpression expression)
            {
            }

            public override void Visit(Function function)
            {
                foreach (LogicalExpression argument in function.Expressions)
                    argument.Accept(this);
                Type type = EncoderType(function.Identifier.Name);
                if (type != null)
                    Blocks.Add(Block(type, new NCalc.Expression(function.Expressions[0]).Evaluate()));
            }

            public override void Visit(Identifier function)
            {
            }
        }

        private object Evaluate(Func<RegisterBlockDefinition, ushort[]> read)
        {
            NCalc.Expression expression = new NCalc.Expression(DecimalText());
            expression.EvaluateFunction += (name, args) =>
            {
                Type type = EncoderType(name);
                if (type != null)
                {
                    RegisterBlockDefinition block = Block(type, args.Parameters[0].Evaluate());
                    GenericViewEncoder encoder = (GenericViewEncoder)Activator.CreateInstance(type);
                    args.Result = encoder.DecodeObject(read(block), 0, block.Length);
                    return;
                }
                foreach (ExpressionPlugin plugin in Plugins)
                {
                    foreach (IExpressionPluginFunction function in plugin.Functions)
                    {
                        if (function.Name == name)
                        {
                            function.Evaluate(args);
                            return;
                        }
                    }
                }
            };
            return expression.Evaluate();
        }
    }
}
