/*
 * Routes Protocol Buffers messages over INetLinker connections by keying each message type on a
 * 31-multiplier hash of its descriptor's full name. Register and Unregister keep a static table
 * from that hash to the descriptor and its list of callbacks, and RegisterHandlers runs marked
 * static setup methods so they can fill the table. On send, PBMessage writes the hash, the payload
 * length and the encoded bytes. HandleMessage reads those fields back, parses with the stored
 * descriptor's parser and calls every registered callback.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using GameCommon.Net;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace GameCommon.Helpers
{
    public static class PBHelper
    {
        /// <summary>
        /// Pairs the descriptor used to parse incoming bytes with the callbacks to run for that
        /// message type.
        /// </summary>
        private class BindInfo
        {
            public MessageDescriptor descriptor = null;
            public List<IProtocolListener> listenerList = null;

            public BindInfo(MessageDescriptor descriptor)
            {
                this.descriptor = descriptor;
                this.listenerList = new List<IProtocolListener>();
            }
        }

        /// <summary>
        /// Keyed by GetHashCode of the descriptor's FullName, the same value PBMessage writes at
        /// the head of each outgoing payload.
        /// </summary>
        private static Dictionary<int, BindInfo> bindInfoDict = new Dictionary<int, BindInfo>();

        /// <summary>
        /// The entry is created on first use, and a callback already in the list (by delegate
        /// equality) is not added a second time.
        /// </summary>
        public static void Register(MessageDescriptor descriptor, Action<INetLinker, IMessage> callback)
        {
            var hash = GetHashCode(descriptor.FullName);
            BindInfo bindInfo = null;
            if (!bindInfoDict.TryGetValue(hash, out bindInfo))
            {
                bindInfo = new BindInfo(descriptor);
                bindInfoDict.Add(hash, bindInfo);
            }
            var listener = GetListener(bindInfo.listenerList, callback);
            if (listener != null)
                return;
            listener = new DefaultListener(callback);
            bindInfo.listenerList.Add(listener);
        }

        public static bool Register<T>(Action<INetLinker, T> callback) where T:IMessage
        {
            // Reads the public static Descriptor property that generated message classes expose,
            // and returns false when T has none or it is not a MessageDescriptor.
            var descriptorInfo = typeof(T).GetProperty("Descriptor", BindingFlags.Public | BindingFlags.Static);
            if (descriptorInfo == null)
                return false;
            var descriptor = descriptorInfo.GetValue(null, null) as MessageDescriptor;
            if (descriptor == null)
                return false;
            var hash = GetHashCode(descriptor.FullName);
            BindInfo bindInfo = null;
            if (!bindInfoDict.TryGetValue(hash, out bindInfo))
            {
                bindInfo = new BindInfo(descriptor);
                bindInfoDict.Add(hash, bindInfo);
            }
            var listener = GetListener(bindInfo.listenerList, callback);
            if (listener != null)
                return true;
            // Wrapped in GenericListener so the IMessage passed at dispatch is cast back to T
            // before the callback runs.
            listener = new GenericListener<T>(callback);
            bindInfo.listenerList.Add(listener);
            return true;
        }

        public static bool Unregister(MessageDescriptor descriptor, Action<INetLinker, IMessage> callback)
        {
            var hash = GetHashCode(descriptor.FullName);
            BindInfo bindInfo = null;
            if (!bindInfoDict.TryGetValue(hash, out bindInfo))
                return false;
            var listener = GetListener(bindInfo.listenerList, callback);
            if (listener == null)
                return false;
            bindInfo.listenerList.Remove(listener);
            // Dropping the empty entry makes HandleMessage return false for this hash until
            // something registers again.
            if (bindInfo.listenerList.Count == 0)
            {
                bindInfoDict.Remove(hash);
            }
            return true;
        }

        public static bool Unregister<T>(Action<INetLinker, T> callback) where T : IMessage
        {
            var descriptorInfo = typeof(T).GetProperty("Descriptor", BindingFlags.Public | BindingFlags.Static);
            if (descriptorInfo == null)
                return false;
            var descriptor = descriptorInfo.GetValue(null, null) as MessageDescriptor;
            if (descriptor == null)
                return false;
            var hash = GetHashCode(descriptor.FullName);
            BindInfo bindInfo = null;
            if (!bindInfoDict.TryGetValue(hash, out bindInfo))
                return false;
            var listener = GetListener(bindInfo.listenerList, callback);
            if (listener == null)
                return false;
            bindInfo.listenerList.Remove(listener);
            if (bindInfo.listenerList.Count == 0)
            {
                bindInfoDict.Remove(hash);
            }
            return true;
        }

        /// <summary>
        /// Calls every parameterless static method, public or not, marked with PBMsgRegister in any
        /// assembly loaded at that moment, so handler registration can happen in one pass at
        /// startup.
        /// </summary>
        public static void RegisterHandlers()
        {
            var assemblyArray = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assembly in assemblyArray)
            {
                var types = assembly.GetTypes();
                foreach (var type in types)
                {
                    var methodInfoArray = type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                    foreach (var methodInfo in methodInfoArray)
                    {
                        if (!methodInfo.IsDefined(typeof(PBMsgRegister), false)) continue;
                        if (methodInfo.GetParameters().Length != 0) continue;
                        methodInfo.Invoke(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Uses NetRUDPOption.ReliableOrdered when no option is given.
        /// </summary>
        public static bool Send<T>(this INetLinker linker, T message) where T : IMessage
        {
            var netMsg = new PBMessage<T>(message);
            return linker.Send(netMsg, NetRUDPOption.ReliableOrdered);
        }

        public static bool Send<T>(this INetLinker linker, T message, NetRUDPOption option) where T : IMessage
        {
            var netMsg = new PBMessage<T>(message);
            return linker.Send(netMsg, option);
        }

        public const byte MessageType = 2;
        private static NetBufferWriter pbBuffer = new NetBufferWriter();
        /// <summary>
        /// Expects an int hash, an int length and then that many bytes of encoded message, the
        /// layout PBMessage.OnSerialize writes; returns false for an unknown hash or a length that
        /// is negative or larger than the bytes left.
        /// </summary>
        internal static bool HandleMessage(INetLinker linker, NetBufferReader reader)
        {
            int hash = reader.ReadInt();
            BindInfo bindInfo = null;
            if (!bindInfoDict.TryGetValue(hash, out bindInfo))
                return false;
            int len = reader.ReadInt();
            if (len < 0 || len > reader.Length - reader.Position)
                return false;
            // Parses straight from the reader's buffer at the current position, limited to len
            // bytes.
            var stream = new CodedInputStream(reader.Buffer, reader.Position, len);
            // Seek is called with len before parsing, which matches the writer's Seek(size) on the
            // sending side.
            reader.Seek(len);
            var message = bindInfo.descriptor.Parser.ParseFrom(stream);
            if (message == null)
                return true;
            // Callbacks run from a copy of the list, so a callback that registers or unregisters
            // does not change the list being iterated.
            tempListenerList.Clear();
            tempListenerList.AddRange(bindInfo.listenerList);
            for (int i = 0; i < tempListenerList.Count; ++i)
            {
                tempListenerList[i].Invoke(linker, message);
            }
            return true;
        }

        private static List<IProtocolListener> tempListenerList = new List<IProtocolListener>();
        /// <summary>
        /// Matches by delegate equality through IsEquals, so only a listener of the same delegate
        /// type holding an equal delegate is found.
        /// </summary>
        private static IProtocolListener GetListener(List<IProtocolListener> listenerList, Action<INetLinker, IMessage> callback)
        {
            for (int i = 0; i < listenerList.Count; ++i)
            {
                var listener = listenerList[i];
                if (listener.IsEquals(callback))
                {
                    return listener;
                }
            }
            return null;
        }

        private static IProtocolListener GetListener<T>(List<IProtocolListener> listenerList, Action<INetLinker, T> callback)
        {
            for(int i = 0; i < listenerList.Count; ++i)
            {
                var listener = listenerList[i];
                if (listener.IsEquals(callback))
                {
                    return listener;
                }
            }
            return null;
        }

        /// <summary>
        /// Computes hash * 31 + character for each char, since (hash &lt;&lt; 5) - hash is hash *
        /// 31, and wraps on overflow in C#'s default unchecked context. For "ab": 'a' (97) gives
        /// 97, then 97 * 31 + 'b' (98) gives 3105. An empty string gives 0.
        /// </summary>
        public static int GetHashCode(string str)
        {
            int hash = 0;
            for (int i = 0; i < str.Length; ++i)
            {
                hash = (hash << 5) - hash + str[i];
            }
            return hash;
        }

        private interface IProtocolListener
        {
            bool IsEquals(object target);
            void Invoke(INetLinker linker, IMessage message);
        }

        private class DefaultListener : IProtocolListener
        {
            private Action<INetLinker, IMessage> callback;
            public DefaultListener(Action<INetLinker, IMessage> callback)
            {
                this.callback = callback;
            }

            public void Invoke(INetLinker linker, IMessage message)
            {
                callback?.Invoke(linker, message);
            }

            public bool IsEquals(object target)
            {
                // A target of a different delegate type casts to null, so it only matches a null
                // callback.
                return (target as Action<INetLinker, IMessage>) == callback;
            }
        }
        private class GenericListener<T> : IProtocolListener where T:IMessage
        {
            private Action<INetLinker, T> callback;
            public GenericListener(Action<INetLinker, T> callback)
            {
                this.callback = callback;
            }

            public void Invoke(INetLinker linker, IMessage message)
            {
                // The cast holds because the message was parsed by T's own descriptor, the one
                // stored when this listener was registered.
                callback?.Invoke(linker, (T)message);
            }

            public bool IsEquals(object target)
            {
                return (target as Action<INetLinker, T>) == callback;
            }
        }
    }

    class PBMessage<T> : INetMessage where T :IMessage
    {
        private T message;
        public byte MessageType
        {
            get
            {
                return PBHelper.MessageType;
            }
        }

        public PBMessage(T message)
        {
            this.message = message;
        }

        /// <summary>
        /// Writes the hash of the descriptor's full name, then the size, then the encoded message.
        /// </summary>
        void INetMessage.OnSerialize(NetBufferWriter writer)
        {
            var size = this.message.CalculateSize();
            // Makes room for both four-byte int headers and the payload at once, before the buffer
            // is used as the target of the MemoryStream.
            writer.ResizeIfNeed(writer.Length + size + 4 + 4);
            writer.Put(PBHelper.GetHashCode(message.Descriptor.FullName));
            writer.Put(size);
            // pos is the payload's start, taken after both headers have been written, and
            // Seek(size) then moves the writer over the bytes the message fills in.
            var pos = writer.Length;
            writer.Seek(size);
            var stream = new MemoryStream(writer.Buffer, pos, size);
            var codedStream = new CodedOutputStream(stream);
            message.WriteTo(codedStream);
            // CodedOutputStream keeps its own buffer, so without Flush the bytes would not reach
            // the writer's array.
            codedStream.Flush();
        }
    }
}
