/*
 * Defines a marker attribute with no members, usable only on methods.
 */
using System;

namespace GameCommon.Helpers
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PBMsgRegister : Attribute{}
}
