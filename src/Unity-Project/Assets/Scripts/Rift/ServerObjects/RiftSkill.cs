/*
 * Node of the rift skill tree. Each nested "next" array becomes a list of child skills, and each
 * child's ParentID is the id this skill holds when the array is read.
 */
using System;
using System.Collections.Generic;

public class RiftSkill : ServerObject {
	private int id;
	private int parentID ;
	private float value;
	private List<RiftSkill> nextSkills = null ;
	
	public int ID {
		get {
			return id ;
		}
	}
	
	public int ParentID {
		get {
			return parentID ;
		}
	}
	
	public float Value {
		get {
			return value ;
		}
	}
	
	public List<RiftSkill> NextSkills {
		get {
			return nextSkills ;
		}
	}
	
	public RiftSkill( Data data , int pID ) {
		// parentID is assigned before SetData, so it is already set while nested data is being
		// parsed.
		parentID = pID ;
		SetData( data );
	}
	
	protected override void SetSpecificData ( string key, object value ) {
		if( key.Equals( "Skill" ) ) {
			// The "Skill" key wraps the skill's own fields one level deep. SetData recurses into
			// that payload on this same object.
			SetData( new Data( value ) ) ;
		}
		else if( key.Equals( "next" ) ) {
			nextSkills = new List<RiftSkill>() ;
			foreach( object json in value as List<object> ) {
				// Uses id as read so far. If "next" is processed before the id is set, the
				// children get 0 as their ParentID.
				nextSkills.Add( new RiftSkill( new Data( json ) , id ) ) ;
			}
		}
		
		base.SetSpecificData( key, value );
	}
}
