/*
 * Maps a grade name, case-insensitively, to a percentage; unlisted names give 100 and a null name
 * throws.
 */
using UnityEngine;

public class GradesConfig : MonoBehaviour {
	public static int GetNextGradePercent(string grade) {
		switch (grade.ToLower()) {
			case "novice" : return 2 ;
			case "senior" : return 5 ;
			case "veteran" : return 10 ;
			case "hero" : return 20 ;
			case "master" : return 30 ;
			case "guru" : return 50 ;
			case "imperator" : return 70 ;
			case "titan" : return 85 ;
			default : return 100 ;
		}
	}
}
