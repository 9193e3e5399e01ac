/*
 * Base for modules: stores an integer id, runs the subclass's init during construction, and
 * forwards commands to the NotificationManager singleton.
 */
using System;
using UnityEngine;

namespace common
{
    public class ModuleBase
    {
        public ModuleBase(int id)
        {
            this.module = id;
            // This runs before any subclass constructor body, so overrides must not rely on fields
            // set there.
            init();
        }

        public int module { get; private set; }

        protected virtual void init()
        {
            // Every subclass must override this without calling base.init(), or construction
            // fails.
            throw new Exception("子类重写");
        }

        public void send<T>(int cmd, T tos, object clientData = null)
        {
            NotificationManager.getInstance().send(cmd, tos, clientData);
        }

        public void send(int cmd, object clientData = null)
        {
            NotificationManager.getInstance().send<object>(cmd, null, clientData);
        }
    }
}
