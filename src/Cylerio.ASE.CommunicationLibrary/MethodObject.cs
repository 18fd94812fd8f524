/*
 * Defines plain holder classes with public fields, filled by their constructors, that let several
 * values travel as one object. MethodObject pairs an untyped parameter with a MethodType, and the
 * other classes bundle ints, strings or an object list.
 */
namespace Cylerio.ASE.CommunicationLibrary
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class MethodObject
    {
        /// <summary>
        /// Typed as object, so a receiver has to cast it to the type that matches the MethodType.
        /// </summary>
        public object parameter;
        public MethodType type;

        public MethodObject(object parameter, MethodType type)
        {
            this.parameter = parameter;
            this.type = type;
        }
    }

    [ComVisible(false)]
    public class IntContainer
    {
        public int int1;
        public int int2;
        public IntContainer(int int1, int int2)
        {
            this.int1 = int1;
            this.int2 = int2;
        }
    }

    [ComVisible(false)]
    public class IntStringContainer
    {
        public int int1;
        public string string1;
        public string string2;

        public IntStringContainer(int int1, string string1, string string2)
        {
            this.int1 = int1;
            this.string1 = string1;
            this.string2 = string2;
        }
    }

    [ComVisible(false)]
    public class ObjectContainer
    {
        /// <summary>
        /// The constructor stores the caller's list reference, so later changes made through that
        /// reference show up here.
        /// </summary>
        public List<object> objectList;

        public ObjectContainer(List<object> objectList)
        {
            this.objectList = objectList;
        }
    }
}
