/*
 * Pairs an objective value with a name and offers a deep copy; the three constructors differ only
 * in the value and name they start from.
 */
using System;

namespace Octopus.Explicit
{
    [Serializable()]
    public class Objective
    {
        public double value
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public Objective(double _value, string _Name)
        {
            this.value = _value;
            this.Name = _Name;
        }
        public Objective(double d)
        {
            this.value = d;
            this.Name = "";
        }
        public Objective()
        {
            // With no argument, the value is positive infinity, which compares greater than every
            // finite double; the name starts empty.
            this.value = double.PositiveInfinity;
            this.Name = "";
        }
        public Objective DeepCopy()
        {

            Objective r = new Objective() { value = this.value, Name = this.Name };
            return r;
        }
    }
}
