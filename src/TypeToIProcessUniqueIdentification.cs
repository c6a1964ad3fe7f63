/*
 * Uses a type's FullName as its process-unique id string.
 */
using System;

namespace PelviMex
{
	internal class TypeToIProcessUniqueIdentification : StringToIProcessUniqueIdentification
	{
		public TypeToIProcessUniqueIdentification(Type type) : base(type.FullName)
		{}
	}
}
