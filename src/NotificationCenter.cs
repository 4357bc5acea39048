/*
 * Calls, by reflection, the method named after a notification on each component added for that
 * name. Observers are kept in one list per name, without duplicates. PostNotification builds one
 * Notification, walks a copy of the list, drops destroyed observers and invokes the method it
 * finds on each. RemoveObserver takes a component off every name at once, and a name with no list
 * is ignored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Posts named notifications. Each observer added for a name gets its method of that name called, public or
/// private, with the Notification when the method takes one. Destroyed observers are dropped.
/// </summary>
public class NotificationCenter {

    public static readonly NotificationCenter defaultCenter = new NotificationCenter();

    /// <summary>
    /// A name's list stays in the map once it is made, even after it empties.
    /// </summary>
    private Dictionary<string, List<Component>> mObservers = new Dictionary<string, List<Component>>();

    public void AddObserver(Component observer, string name)
    {
        List<Component> observers;
        if (!mObservers.TryGetValue(name, out observers))
        {
            observers = new List<Component>();
            mObservers[name] = observers;
        }
        // Adding the same component twice for a name keeps one entry, so it is called once per
        // post.
        if (!observers.Contains(observer))
            observers.Add(observer);
    }

    public void RemoveObserver(Component observer)
    {
        foreach (List<Component> observers in mObservers.Values)
            observers.Remove(observer);
    }

    public void PostNotification(Component sender, string name)
    {
        // Observers get a Notification whose data is null.
        PostNotification(sender, name, null);
    }

    public void PostNotification(Component sender, string name, Hashtable data)
    {
        List<Component> observers;
        if (!mObservers.TryGetValue(name, out observers))
            return;

        Notification notification = new Notification(sender, name, data);
        // A handler may load a scene or add and remove observers, so a copy is walked.
        foreach (Component observer in observers.ToArray())
        {
            // Unity's equality makes a destroyed component equal null. It is removed from the live
            // list, not from the copy being walked.
            if (observer == null)
            {
                observers.Remove(observer);
                continue;
            }
            MethodInfo method = FindMethod(observer.GetType(), name);
            if (method == null)
                continue;
            method.Invoke(observer, method.GetParameters().Length == 0 ? null : new object[] { notification });
        }
    }

    private static MethodInfo FindMethod(System.Type type, string name)
    {
        // Searches the runtime type first and then each base type, so a derived class's method is
        // found before a base class's method of the same name.
        for (; type != null; type = type.BaseType)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.Name == name && method.GetParameters().Length <= 1)
                    return method;
            }
        }
        return null;
    }

    public class Notification
    {
        public Component sender;
        public string name;
        public Hashtable data;

        public Notification(Component sender, string name, Hashtable data)
        {
            this.sender = sender;
            this.name = name;
            this.data = data;
        }
    }
}
