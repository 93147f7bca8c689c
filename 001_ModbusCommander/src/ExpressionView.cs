using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using ModbusCommander.Plugins;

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
        /// The blocks read by evaluating the expression over zeroed registers. An expression that
        /// fails gives the blocks read before it failed.
        /// </summary>
        public override RegisterBlockDefinition[] RequiredRegisters()
        {
            List<RegisterBlockDefinition> blocks = new List<RegisterBlockDefinition>();
            try
            {
                Evaluate(definition =>
                {
                    blocks.Add(definition);
                    return new ushort[definition.Length];
                });
            }
            catch (Exception)
            {
            }
            return blocks.ToArray();
        }

        /// <summary>
        /// Addresses may be written in hexadecimal, as the program shows them; NCalc reads decimal
        /// numbers only, so "0x10" is given to it as "16".
        /// </summary>
        private object Evaluate(Func<RegisterBlockDefinition, ushort[]> read)
        {
            string text = Regex.Replace(Expression, @"\b0[xX]([0-9A-Fa-f]+)\b", m => Convert.ToInt64(m.Groups[1].Value, 16).ToString());
            NCalc.Expression expression = new NCalc.Expression(text);
            expression.EvaluateFunction += (name, args) =>
            {
                foreach (Type type in GenericViewEncoder.AvailableTypes)
                {
                    if (!type.IsDefined(typeof(GenericViewEncoder.ExpressionNameAttribute), false) || GenericViewEncoder.ExpressionName(type) != name)
                        continue;
                    ushort length = GenericViewEncoder.ExpressionLength(type);
                    ushort address = Convert.ToUInt16(args.Parameters[0].Evaluate());
                    GenericViewEncoder encoder = (GenericViewEncoder)Activator.CreateInstance(type);
                    args.Result = encoder.DecodeObject(read(new RegisterBlockDefinition(address, length, RegisterType.HoldingRegister)), 0, length);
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
