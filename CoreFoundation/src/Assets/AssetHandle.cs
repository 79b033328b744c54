/*
 * Handle for one asynchronous asset request. It carries the requested name and type and, once
 * completed, the loaded object, which OnCompleted takes from the first completion argument.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

namespace CoreFoundation.Assets
{
    public class AssetHandle : YieldHandle
    {
        public virtual string Name
        {
            get
            {
                return name;
            }
        }

        public virtual Type Type
        {
            get
            {
                return type;
            }
        }

        public virtual Object Asset
        {
            get
            {
                return asset;
            }
        }

        internal AssetHandle(string name)
        {
            this.name = name;
            this.type = null;
        }

        internal AssetHandle(string name, Type type)
        {
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// With no arguments, Asset stays null. A first argument that is not a UnityEngine.Object
        /// also yields null because of the as cast.
        /// </summary>
        protected override void OnCompleted(object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }

            this.asset = args[0] as Object;
        }

        private string name = string.Empty;
        private Object asset = null;
        private Type type = null;
    }
}
