/*
 * Keeps TimeStamp objects in an ArrayList with a typed indexer and Add methods; the parameterless
 * Add creates and appends a TimeStamp built with "AllDataObjectsTimeStamp".
 */
using System.Collections;

namespace PrineVia.Xades
{
    public class AllDataObjectsTimeStampCollection : ArrayList
    {
        public new TimeStamp this[int index]
        {
            get
            {
                // Casts on read, so a non-TimeStamp item throws.
                return (TimeStamp)base[index];
            }
            set
            {
                base[index] = value;
            }
        }

        public TimeStamp Add(TimeStamp objectToAdd)
        {
            base.Add(objectToAdd);
            return objectToAdd;
        }

        public TimeStamp Add()
        {
            return Add(new TimeStamp("AllDataObjectsTimeStamp"));
        }
    }
} 
