/*
 * Name-keyed event dispatch: Receptor components override OnNotification, and the ReceptorManager
 * module keeps a list of receptors per event name. Notify passes the event name and its arguments
 * to each receptor listed under that name, in the order they were added. The manager is reached
 * through AppFacade's module lookup and can remove itself from there.
 */
using UnityEngine;
using System.Collections.Generic;
using Zenlarel;

namespace Zenlarel
{
    public class Receptor : MonoBehaviour
    {

        public virtual void OnNotification(string p_event, params object[] p_data)
        {
        }

    }

    public class ReceptorManager : Module
    {

        public static ReceptorManager Instance { get { return AppFacade.Instance.GetModule<ReceptorManager>(); } }

        private Dictionary<string, List<Receptor>> m_Receptors = new Dictionary<string, List<Receptor>>();

        public void AddReceptor(string p_event, Receptor receptor)
        {
            List<Receptor> receptorListForEvent = null;
            if (m_Receptors.TryGetValue(p_event, out receptorListForEvent) == false)
            {
                receptorListForEvent = new List<Receptor>();
                m_Receptors.Add(p_event, receptorListForEvent);
            }
            // No duplicate check: a receptor added twice for one event is notified twice.
            receptorListForEvent.Add(receptor);
        }

        public void RemoveReceptor(string p_event, Receptor receptor)
        {
            List<Receptor> receptorListForEvent = null;
            if (m_Receptors.TryGetValue(p_event, out receptorListForEvent) == false)
            {
                return;
            }
            // List.Remove drops only the first occurrence of the receptor.
            receptorListForEvent.Remove(receptor);
            // Lists that become empty are removed, so the map holds only events that still have
            // receptors.
            if (receptorListForEvent.Count == 0)
                m_Receptors.Remove(p_event);
        }
        /// <summary>
        /// 通知所有监听某个事件的Receptor
        /// </summary>
        public void Notify(string p_event, params object[] p_data)
        {
            List<Receptor> receptorListForEvent = null;
            if (m_Receptors.TryGetValue(p_event, out receptorListForEvent) == false)
            {
                return;
            }
            // Iterates over a copy, so a receptor may add or remove receptors during its callback
            // without breaking the loop.
            foreach (Receptor receptor in receptorListForEvent.ToArray())
            {
                receptor.OnNotification(p_event, p_data);
            }
        }


        public void RemoveSelf()
        {
            // The module is removed by the type's full name string.
            AppFacade.Instance.RemoveModule(typeof(ReceptorManager).ToString());
        }
    }

}
