/*
 * Holds one behaviour tree node: a condition index, an action index, an ordered array of links to
 * child nodes, and editor data for position and collapse. EvaluateNode checks the condition on the
 * given IA, runs the action, and then tries the child links in order until one reports success.
 * The editing methods grow, shrink, reorder and clear the child array. The two ParseNode overloads
 * write and read a text form in which '#' opens a node, '$' or '%' introduces a plain or random
 * link, and '&' closes the node.
 */
using UnityEngine;
using System.IO;
using System;


[System.Serializable]
public class IANode {
		
	/* array de enlaces a sus hijos */
	public IALink[] childs;
	
	/* string comando y acción */
	public string sCondition;
	public string sAction;
	
	public Vector3 nodeCoords = Vector3.zero;
	
	/* nodo principal collapsed */
	public bool showChilds = true;
	
	/// <summary>
	/// -1 marks a node whose condition always passes.
	/// </summary>
	public int iCondition = -1;
	public int iAction = -1;	
	
	/* inicializacion */
	public IANode(string sCondition, string sAction) {
		this.sCondition = sCondition;
		this.sAction = sAction;
	}
	
	/// <summary>
	/// Compares only condition and action indices, recursively; link types, gates and editor data
	/// are ignored, and the other node's children are not checked when this node has none.
	/// </summary>
	public bool CompareTo(IANode other)
	{
		if ((iCondition != other.iCondition) || (iAction != other.iAction))
		{
			return false;
		}
		
		if (childs != null)
		{
			if (other.childs == null)
			{
				return false;
			}
			
			if (childs.Length != other.childs.Length)
			{
				return false;
			}
			
			for (int i = 0; i < childs.Length; i++)
			{
				if (!childs[i].node.CompareTo(other.childs[i].node))
				{
					return false;
				}
			}
		}
		
		
		return true;
	}
	
	public void changeShow()
	{
		showChilds = !showChilds;
	}
	
	/* evalua el nodo y todos los enlaces con sus hijos */
	public bool EvaluateNode (IA tree) {
		tree.LinkRandomExplored = 0;
		// Resetting these here starts a fresh random draw from 0 to 98 for this node's random
		// links.
		tree.LinkRandomNumber = UnityEngine.Random.Range(0,99);
				
		bool iResult = tree.CheckCondition(iCondition) || (iCondition == -1);
		
		if (iResult) {
			/* lo hacemos antes para que si no se hace nada no tenga que parar a que acabe un sleep. */
			tree.DoAction(iAction);			
			if (childs != null) { /* nodo final */
				foreach(IALink link in childs) {
					if (link.EvaluateLink(tree)) { 
						/* si el nodo ejecuta la accion no hay que pasar a mas nodos, si al ultimo no
						 * ejecuta el enlace no la hara tampoco, es decir no apreterà en el resto de nodos */
						return true;
					}
				}
			}
		}
		// Reports whether the condition held, not whether the action or any child ran.
		return iResult;
	}
	
	/* añadir un nuevo nodo hijo */
	public void AddChildNode(IANode newNode) {	
		if (childs == null) {
			childs = new IALink[1];
			childs[0] = new IALink(newNode);
		}
		else {
			int order = childs.Length;
			// Grows the array by one, so children keep their insertion order, which is also their
			// evaluation order.
			Array.Resize(ref childs,order+1);
			childs[order] = new IALink(newNode);
		}
	}
	
	
	/* añadir un nuevo nodo hijo por aleatorios */
	public void AddChildRandomNode(IANode newNode, int iRandomGate) {
		if (childs == null) {
			childs = new IALink[1];
			childs[0] = new IARandomLink(newNode,iRandomGate);
		}
		else {
			int order = childs.Length;
			Array.Resize(ref childs,order+1);
			childs[order] = new IARandomLink(newNode,iRandomGate);
		}
	}

	
	public int FindIndexInChilds(IANode btNode)
	{
		foreach(IALink link in childs) {
			if (link.node == btNode) {
				return Array.IndexOf(childs,link);
			}
		}
        return -1;
	}
	
	public bool RemoveOneNode(IANode btNode)
	{	
		// Shifts later links down one slot and then shrinks the array; removing the only child
		// leaves an empty array, not null.
		int initialLenght = childs.Length;
		int iIndexFound = FindIndexInChilds(btNode);
			
		if (iIndexFound > -1)
		{
			// iIndexFound is updated because the CurrentChilds will be reduced
			for (int i = iIndexFound; i < (initialLenght-1); ++i)
			{
				childs[i] = childs[i+1];	
			}
			Array.Resize(ref childs,initialLenght-1);
		}	
		return (iIndexFound > -1);
	}
	
	public void IndexOffsetChild(IANode btNode, int desp)
	{
		int childsCount = childs.Length;
		int iIndexFound = FindIndexInChilds(btNode);
		
		if (iIndexFound > -1)
		{
			// The offset is clamped, and the two links swap places: with 4 children, moving index
			// 1 by +5 swaps it with index 3.
			int nextIndex = iIndexFound + desp;
			
			if (nextIndex < 0)
				nextIndex = 0;
			if (nextIndex >= childsCount)
				nextIndex = childsCount-1;
			
			if (nextIndex != iIndexFound)
			{
				IALink link = childs[iIndexFound];
				childs[iIndexFound] = childs[nextIndex];
				childs[nextIndex] = link;
			}
			
		}
	}
	
	public bool RemoveAllNodes()
	{
		childs = null;
		return true;
	}
	
	/* graba en un fichero el nodo actual despues sus enlaces y finalmente cada nodo raiz hijo y asi hasta recorrer todo el arbol */
	public void ParseNode(StreamWriter sw) {
		// A node writes as "#condition", then an action line, its links, and a closing "&" line.
		sw.Write("#");//significa empezar nodo
		sw.WriteLine("" + iCondition);//prefijo(comando, string)
		sw.WriteLine("" + iAction); //sufijo(accion, string)
		if (childs != null) {
			foreach(IALink link in  childs) {
				link.ParseLink(sw);
			}
		}
		sw.WriteLine("&");//fin de nodo
	}
	
	/// <summary>
	/// Expects the leading '#' to have been read already by the caller.
	/// </summary>
	public void ParseNode(StreamReader sr) {
		iCondition = int.Parse(sr.ReadLine());
		iAction = int.Parse(sr.ReadLine());
		childs = null;
		while (true) {
			// Newlines left after a child's '&' do not match any marker and are skipped by the
			// loop.
			int iRead = sr.Read();
			if (iRead == -1) { /* fin del fichero */
				break;
			}
			char c = (char) iRead;
			if (c == '&') { /* fin deste nodo */
				break;
			}
			
			IANode newNode= new IANode(null,null);//sufijo de condiciones
			
			if (c == '$') {
				sr.ReadLine();//no importa el valor de este nodo(igual que padre +1)
				sr.Read();//saco '#'
				newNode.ParseNode(sr);
				AddChildNode(newNode);
			}
			else if (c == '%') {
				String sRandom = sr.ReadLine();//no importa el valor de este nodo(igual que padre +1)
				sr.Read();//saco '#'
				newNode.ParseNode(sr);
				AddChildRandomNode(newNode,int.Parse(sRandom));
			}
		}
	}
}
