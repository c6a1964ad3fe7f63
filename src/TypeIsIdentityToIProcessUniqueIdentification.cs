/*
 * Makes a Type and any instance of it yield the same id: the type's full name.
 */
using System;

namespace PelviMex
{
	internal class TypeIsIdentityToIProcessUniqueIdentification : TypeToIProcessUniqueIdentification
	{
		public TypeIsIdentityToIProcessUniqueIdentification(object obj) : base((obj is Type) ? obj as Type : obj.GetType())
		{}
	}
}
