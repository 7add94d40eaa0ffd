/*
 * Holds one decision variable: a numeric value with a pool index, an identifier and a name, plus a
 * deep copy that carries over all four properties.
 */
using System;

namespace Octopus.Explicit
{
    [Serializable()]
    public class Gene
    {
        public double value { get; set; }
        public int PoolIndex { get; set; }
        public System.Guid ID { get; set; }
        public string Name { get; set; }
        public Gene(Double d)
        {
            // Both constructors set PoolIndex to -1 and Name to "-", so they differ only in value;
            // the parameterless one starts the value at -1.
            this.PoolIndex = -1;
            this.ID = new Guid();
            this.Name = "-";
            this.value = d;
        }
        public Gene()
        {
            this.PoolIndex = -1;
            this.ID = new Guid();
            this.Name = "-";
            this.value = -1;
        }
        public Gene DeepCopy()
        {

            Gene r = new Gene() { value = value, Name = Name, ID = ID, PoolIndex=PoolIndex };
            return r;
        }
    }
}
