/*
 * Holds one named objective result with its type. The parameterless constructor gives an empty
 * name, NotSpecified type and infinite value.
 */
using System;

namespace Octopus.OctopusOriginal
{
    [Serializable()]
    public class Objective
    {
        public double value { get; set; }
        public string Name { get; set; }
        public ObjectiveType objType { get; set; }

        public Objective(double _value, string _Name, ObjectiveType _objType)
        {
            this.value = _value;
            this.Name = _Name;
            this.objType = _objType;
        }

        public Objective()
        {
            // Any finite result compares lower than this starting value.
            this.value = double.PositiveInfinity;
            this.Name = "";
            this.objType = ObjectiveType.NotSpecified;
        }
    }
}
