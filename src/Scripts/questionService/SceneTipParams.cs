/*
 * Holds a tip's path, priority and display duration, numbered by a static counter that starts at
 * 1.
 */
using UnityEngine;


public class SceneTipParams
{
	public string path { get; private set; }
	public int priority { get; private set; }
	public float duration { get; private set; }
	public object data;

	public int id { get; private set;}

	private static int lastId;

	public SceneTipParams(string path, int priority = 0, float duration = 1f)
	{
		this.id = lastId += 1;
        this.path = path;
        this.priority = priority;
        this.duration = duration;
    }

	public SceneTipParams clone(object data)
	{
		// Keeps the original id, though the constructor call still advances the counter.
		return new SceneTipParams(this.path, this.priority, this.duration) { id = this.id, data = data };
	}
}
