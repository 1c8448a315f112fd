using System;

namespace Soltemex.DroidBuilder.Helpers
{
    public class ResourceReference
    {
        string __type;
        string __name;
        long __value;
        long __updated_value;

        public string Type
        {
            get { return __type; }
            set { __type = value; }
        }

        public string Name
        {
            get { return __name; }
            set { __name = value; }
        }

        public long Value
        {
            get { return __value; }
            set { __value = value; }
        }

        /// <summary>
        /// Nothing here copies Value into this; it reads 0 until assigned, as Value does.
        /// </summary>
        public long UpdatedValue
        {
            get { return __updated_value; }
            set { __updated_value = value; }
        }
    }
}
