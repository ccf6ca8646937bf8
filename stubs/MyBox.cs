/*
 * Plain stand-in for MyBox's Singleton: the last created instance of the type is the Instance.
 */
using System;
using UnityEngine;

namespace MyBox
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T? Instance { get; private set; }

        public Singleton(IntPtr ptr) : base(ptr) => Instance = this as T;
    }
}
