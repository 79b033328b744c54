/*
 * Caches shaders by name in a static dictionary in front of Shader.Find. Find checks the cache,
 * falls back to Shader.Find and stores any hit; the Cache overloads preload shaders, and
 * CleanCache empties the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CoreFoundation
{
    public static class Shaders
    {
        private static Dictionary<string, Shader> shaderMap = new Dictionary<string, Shader>();

        /// <summary>
        /// Misses are not cached, so a name Shader.Find cannot resolve is searched again each call.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader = null;
            shaderMap.TryGetValue(name, out shader);
            if (shader != null)
                return shader;

            shader = Shader.Find(name);
            if (shader != null)
            {
                shaderMap[shader.name] = shader;
            }

            return shader;
        }

        /// <summary>
        /// An entry already present wins over a later shader with the same name.
        /// </summary>
        public static void Cache(List<Shader> shaders)
        {
            for (int i = 0; i < shaders.Count; i++)
            {
                var shader = shaders[i];
                if (shaderMap.ContainsKey(shader.name))
                    continue;
                shaderMap.Add(shader.name, shader);
            }
        }

        public static void Cache(Shader[] shaders)
        {
            for (int i = 0; i < shaders.Length; i++)
            {
                var shader = shaders[i];
                if (shaderMap.ContainsKey(shader.name))
                    continue;
                shaderMap.Add(shader.name, shader);
            }
        }

        public static void CleanCache()
        {
            shaderMap.Clear();
        }
    }
}
