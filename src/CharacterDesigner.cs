/*
 * Lets the inspector pick one variant per equipment slot: whenever a serialized value changes in
 * the editor, OnValidate turns on only the child at the chosen index in each slot's array and
 * turns off the rest.
 */
using UnityEngine;

public class CharacterDesigner : MonoBehaviour
{
   [Range(0, 31)] public int body;
   [Range(0, 25)] public int boots;
   [Range(0, 43)] public int cape;
   [Range(0, 35)] public int gauntlets;
   [Range(0, 38)] public int helmet;
   [Range(0, 25)] public int legs;
   
   //胸部 靴子 披风 腕部 头盔 腿部
   public Transform[] t_body;
   public Transform[] t_boots;
   public Transform[] t_cape;
   public Transform[] t_gauntlets;
   public Transform[] t_helmet;
   public Transform[] t_legs;
   private void OnValidate()
   {
      Show(t_body,body);
      Show(t_boots,boots);
      Show(t_cape,cape);
      Show(t_gauntlets,gauntlets);
      Show(t_helmet,helmet);
      Show(t_legs,legs);
   }

   /// <summary>
   /// An index at or past the array length, such as 31 for a 20-element array, leaves every part of
   /// that slot hidden.
   /// </summary>
   private void Show(Transform[] parts, int index)
   {
      for (int i = 0; i < parts.Length; i++)
      {
         parts[i].gameObject.SetActive(i == index);
      }
   }
}
