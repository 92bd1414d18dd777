/*
 * Base request: WriteParam returns frame bytes (null here); needWriteParam defaults true.
 */
using System;

namespace TklsConsts.ClassesSender
{
    public class BaseSender
    {
        public virtual Byte[] WriteParam() => null;
        public Boolean needWriteParam = true;
    }
}
