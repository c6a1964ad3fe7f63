/*
 * Wraps an IProcessUniqueIdentification, passing Id through to the wrapped Implementation and
 * giving the wrapper value equality. Every operator, Equals overload and GetHashCode works on the
 * Id string, so two wrappers, or a wrapper and a bare implementation, with the same Id count as
 * equal.
 */
using System;

namespace PelviMex.AddOn.Adapter
{
  internal class ProxiedIProcessUniqueIdentification : ProxiedInterface<IProcessUniqueIdentification>, IProcessUniqueIdentification
  {
    public ProxiedIProcessUniqueIdentification(IProcessUniqueIdentification implementation) : base(implementation) { }

    public string Id
    {
      get
      {
        return Implementation.Id;
      }
    }

    #region Object Override

    /// <summary>
    /// Takes object, so == here is reference comparison: same instance or both null gives true,
    /// exactly one null gives false, and null means the caller must compare Ids.
    /// </summary>
    private static bool? NullAndInstanceEquality(object a, object b)
    {
      if (a == b)
        return true;

      if (a == null || b == null)
        return false;

      return null;
    }

    public static bool operator ==(ProxiedIProcessUniqueIdentification a, ProxiedIProcessUniqueIdentification b)
    {
      if ((object)a == null && (object)b == null)
        return true;

      if ((object)a == null || (object)b == null)
        return false;

      // Nulls are already handled above, so the helper only short-circuits the same instance;
      // otherwise the strings are compared by value.
      return NullAndInstanceEquality(a, b) ?? a.Implementation.Id == b.Implementation.Id;
    }

    public static bool operator !=(ProxiedIProcessUniqueIdentification a, ProxiedIProcessUniqueIdentification b)
    {
      return !(a == b);
    }

    public static bool operator ==(ProxiedIProcessUniqueIdentification a, IProcessUniqueIdentification b)
    {
      if ((object)a == null && (object)b == null)
        return true;

      if ((object)a == null || (object)b == null)
        return false;

      // A wrapper matches a bare implementation, including the one it wraps, when the Ids are
      // equal.
      return NullAndInstanceEquality(a, b) ?? a.Implementation.Id == b.Id;
    }

    public static bool operator !=(ProxiedIProcessUniqueIdentification a, IProcessUniqueIdentification b)
    {
      return !(a == b);
    }

    public static bool operator ==(IProcessUniqueIdentification a, ProxiedIProcessUniqueIdentification b)
    {
      if ((object)a == null && (object)b == null)
        return true;

      if ((object)a == null || (object)b == null)
        return false;

      return NullAndInstanceEquality(a, b) ?? a.Id == b.Implementation.Id;
    }

    public static bool operator !=(IProcessUniqueIdentification a, ProxiedIProcessUniqueIdentification b)
    {
      return !(a == b);
    }

    public override bool Equals(object obj)
    {
      // Since the wrapper itself implements the interface, another wrapper passes this type test
      // too.
      return obj is IProcessUniqueIdentification && (obj as IProcessUniqueIdentification).Id == Implementation.Id;
    }

    public bool Equals(ProxiedIProcessUniqueIdentification puid)
    {
      return puid.Implementation.Id == Implementation.Id;
    }

    public bool Equals(IProcessUniqueIdentification puid)
    {
      return puid.Id == Implementation.Id;
    }

    public override int GetHashCode()
    {
      // Hashing the Id keeps hash codes consistent with the Id-based equality.
      return Implementation.Id.GetHashCode();
    }
    #endregion
  }
}
