/*
 * Contract for objects that draw themselves through one Draw call.
 */
using UnityEngine;

public interface IGizmoInfo
{
  void Draw();
}
