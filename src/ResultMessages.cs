/*
 * Holds an action's success flag, its user-facing message and an optional payload, which
 * controllers return as JSON.
 */
using System;
using System.Web;
using System.Runtime.Serialization;


namespace Controllers
{
    [DataContract]
    public class ResultMessages
    {

        

        [DataMember]
        public bool Result;
        [DataMember]
        public string Message;
        [DataMember]
        public Object Data;


    }
}
