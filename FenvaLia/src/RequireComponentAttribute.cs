using System;

namespace FenvaLia
{
    /// <summary>
    /// Names a component (by class name) that a skill class needs beside it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponentAttribute : Attribute
    {
        public string name;

        public RequireComponentAttribute(string name)
        {
            this.name = name;
        }
    }
}
