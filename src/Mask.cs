/*
 * Unity MonoBehaviour whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class Mask : MonoBehaviour
{
  void Start()
  {

  }
  void Update()
  {
      
  }
}
