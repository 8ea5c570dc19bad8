/*
 * Connects a node to one child. A plain link returns whatever the child's evaluation returns; a
 * random link adds its gate to a running total kept on the IA and fires once that total passes the
 * IA's draw. Each link writes its own marker line ahead of the child node when the tree is saved.
 */
using UnityEngine;
using System.IO;

/* enlace normal entre nodos */
public class IALink {
	
	public IANode node;
		
	public IALink(IANode myNode) {
		node = myNode;
	}
	
	/// <summary>
	/// Passes the child's condition result up, so a failing child lets the parent try the next
	/// link.
	/// </summary>
	public virtual bool EvaluateLink (IA tree) {
		return node.EvaluateNode(tree);		
	}
	
	public virtual void ParseLink(StreamWriter sw) {
		sw.WriteLine("$");  
		node.ParseNode(sw);
	}
	
	public virtual void ParseLink(StreamReader sr) {}
}

/* enlace que se activa solo el nº de ocasiones requeridas respecto al total */
public class IARandomLink : IALink {
	
	/* frecuencia deseada. */
	public int iRandomGate;
	
	public IARandomLink(IANode myNode, int iRandomGate) : base(myNode){
		this.iRandomGate = iRandomGate;
	}
	
	public override bool EvaluateLink (IA tree) {
		
		/* la acumulacion lo hacemos en el raiz para no perder cuenta del global */
		int iTmp = tree.LinkRandomExplored += iRandomGate;
		
		// With gates 30 and 70 and a draw of 45, the first link sums to 30 and fails, and the
		// second sums to 100 and fires.
		if (iTmp > tree.LinkRandomNumber) {		
			node.EvaluateNode(tree);
			// Returns true whatever the child's result, so a fired random link stops the parent
			// from trying later links.
			return true;
		}
		return false;		
	}
	
	public override void ParseLink(StreamWriter sw) {
		sw.Write("%");
		sw.WriteLine("" + iRandomGate);
		node.ParseNode(sw);
	}
	
	public override void ParseLink(StreamReader sr) {}
}
