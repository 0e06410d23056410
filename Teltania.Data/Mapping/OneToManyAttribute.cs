/*
 * Empty attribute with no members and no declared usage restrictions.
 */
using System;

namespace Teltania.Data.Mapping
{
  public class OneToManyAttribute : Attribute
  {
  }
}
