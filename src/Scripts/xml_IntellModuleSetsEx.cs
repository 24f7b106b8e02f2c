/*
 * Defines extra saved-settings records for each module. A base class holds the shared counters,
 * and a factory maps a module key string to its subclass. NewString returns null for any key it
 * does not list, and the three classics keys share one class. Load and Save are virtual hooks that
 * each subclass overrides.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
namespace xmlSets
{
    public class IMSetItemExBase
    {
        public string guid;
        public int mtime;
        public int atime;
        public int right;
        public int alltime;
        public int times;
        /// <summary>
        /// Example: "IM.ClassicsTTK" yields an IMClassicsMemoryItemEx, while an unlisted key such
        /// as "IM.Exam" yields null, so callers must check the result.
        /// </summary>
        static public IMSetItemExBase NewString(string str)
        {
            switch (str)
            {
                case "IM.NumbersMemory":
                    return new IMNMItemEx();
                case "IM.PokerMemory":
                    return new IMPMItemEx();
                case "IM.PIMemory":
                    return new IMPIItemEx();
                case "IM.PhoneNumber":
                    return new IMPhoneNumberItemEx();
                case "IM.TSixStgs":
                case "IM.ClassicsTCP":
                case "IM.ClassicsTTK":
                    return new IMClassicsMemoryItemEx();
                case "IM.PositionPlace":
                    return new IMPositionMemoryItemEx();
                default:
                    return null;
            }
        }
        /// <summary>
        /// Hook for reading a record from an XML node; the base version does nothing.
        /// </summary>
        public virtual void Load(XmlNode node)
        {

        }
        /// <summary>
        /// Hook for writing the record; the base version does nothing.
        /// </summary>
        public virtual void Save()
        {

        }
    }
    public class IMNMItemEx : IMSetItemExBase
    {
        public override void Load(XmlNode node)
        {

        }
        public override void Save()
        {

        }
    }
    public class IMPMItemEx : IMSetItemExBase
    {
        public override void Load(XmlNode node)
        {

        }
        public override void Save()
        {

        }
    }
    public class IMPIItemEx : IMSetItemExBase
    {
        public override void Load(XmlNode node)
        {

        }
        public override void Save()
        {

        }
    }
    public class IMPhoneNumberItemEx : IMSetItemExBase
    {
        public override void Load(XmlNode node)
        {

        }
        public override void Save()
        {

        }
    }

    public class IMClassicsMemoryItemEx : IMSetItemExBase
    {
        public override void Load(XmlNode node)
        {

        }
        public override void Save()
        {

        }
    }

    public class IMPositionMemoryItemEx : IMSetItemExBase
    {
        public override void Load(XmlNode node)
        {

        }
        public override void Save()
        {

        }
    }
}
