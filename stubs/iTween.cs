// Small working replacement of the iTween tween plug-in (no registry serves it): ScaleTo, RotateAdd
// and Stop. A tween is a component on its target; it eases linearly and ends on the exact value.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeInOutExpo, easeOutQuint, easeOutCubic }

    Vector3 from, to;
    bool rotate;
    float time, done;

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            hash[args[i]] = args[i + 1];
        }
        return hash;
    }

    public static void ScaleTo(GameObject target, Hashtable args) => Add(target, args, target.transform.localScale, (Vector3)args["scale"], false);

    public static void RotateAdd(GameObject target, Hashtable args) => Add(target, args, Vector3.zero, new Vector3(Get(args, "x"), Get(args, "y"), Get(args, "z")), true);

    public static void Stop(GameObject target) => target.components.OfType<iTween>().ToList().ForEach(Host.Kill);

    static float Get(Hashtable args, string key) => Convert.ToSingle(args[key] ?? 0);

    static void Add(GameObject target, Hashtable args, Vector3 from, Vector3 to, bool rotate)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.from = from;
        tween.to = to;
        tween.rotate = rotate;
        tween.time = Get(args, "time");
    }

    void Update()
    {
        done = Math.Min(done + Time.deltaTime, time);
        float k = time > 0 ? done / time : 1;
        if (rotate)
        {
            // from holds the degrees added so far.
            Vector3 step = to * k - from;
            from = to * k;
            transform.Rotate(step.x, step.y, step.z);
        }
        else
        {
            transform.localScale = from + (to - from) * k;
        }
        if (done >= time)
        {
            Destroy(this);
        }
    }
}
