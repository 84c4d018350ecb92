/*
 * tobj pairs a display name with an eqoid definition.
 */
using System;

namespace XmlCom
{
    [Serializable()]
        public class tobj
        {
            public string Name { get; set; }
            public eqoid eqoid { get; set; }
        }

}
