// Stand-in for DOTween (not the real library): the getter and setter a tweener reads and writes its value through.
namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}
