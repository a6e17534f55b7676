// Stand-in for the editor coroutine helper (EditorCoroutine): runs a routine to its end inside the call, draining
// nested IEnumerators and stepping over yield instructions (WaitForFixedUpdate and the like).
using System.Collections;
using System.Collections.Generic;

public class EditorCoroutine
{
    // Routines that StopCoroutine asked to end; checked between steps.
    private static readonly HashSet<IEnumerator> s_Stopped = new HashSet<IEnumerator>();

    public static EditorCoroutine StartCoroutine(IEnumerator routine, object owner)
    {
        if (routine == null) return null;
        s_Stopped.Remove(routine);
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        stack.Push(routine);
        while (stack.Count > 0)
        {
            if (s_Stopped.Contains(routine)) break;
            IEnumerator top = stack.Peek();
            if (!top.MoveNext()) { stack.Pop(); continue; }
            IEnumerator nested = top.Current as IEnumerator;
            if (nested != null) stack.Push(nested);
        }
        s_Stopped.Remove(routine);
        return new EditorCoroutine();
    }

    public static void StopCoroutine(IEnumerator routine, object owner)
    {
        if (routine != null) s_Stopped.Add(routine);
    }
}
