using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ModbusCommander
{
    /// <summary>
    /// A named list of views, shown as one tab of a view form.
    /// </summary>
    [DataContract]
    public class ViewGroup : IEnumerable<View>
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public List<View> Views { get; set; }

        public ViewGroup(string name)
        {
            Name = name;
            Views = new List<View>();
        }

        public IEnumerator<View> GetEnumerator()
        {
            return Views.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
