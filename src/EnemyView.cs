/*
 * Empty View subclass for enemies; it adds no members.
 */
using UnityEngine;
using Bingo;

public class EnemyView : View {

}
