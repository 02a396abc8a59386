using System;
using System.Collections.Generic;
using System.Linq;

namespace TelnoRia {
	// класс для реализации отмены действий на ЭДС
	class UndoRedo {
		UndoSet[] stack;                            //стек действий
		Relatives rel;                              //ссылка на родителя
		int lev,                                    //глубина стека
		    pos,                                    //позиция в стеке
		    max;                                    //максимальная позиция
		UndoSet currSet;
		// конструктор стека действий
		 internal UndoRedo(Relatives r, int lv) { rel = r; lev = lv; reset(); }
		// очистка стека
		 internal void reset() {
			if (stack == null)
				stack = new UndoSet[lev];
			else
				Array.Clear(stack, 0, lev);
			// -1 means empty: both undo and redo are unavailable until complete is called.
			pos = max = -1;
			rel.miUnDo.Enabled = rel.miReDo.Enabled = false;
		}
		// добавить элемент для отмены
		 internal void add(int ind, object obj) {
			// сформировать набор действий
			if (currSet == null)
				currSet = new UndoSet();
			// добавить к набору
			switch (ind) {
			// Codes for ind: 0 moved position, 1 changed record, 2 created, 3 deleted; any other
			// value is ignored, yet currSet is still started.
			case 0:                                 //изменена позиция
				// Each set keeps an object once per kind; a repeated add is skipped.
				if (currSet.moved == null)
					currSet.moved = new HashSet<PersonPos>();
				else if (currSet.moved.Contains(obj))//повтор существует
					break;
				currSet.moved.Add((PersonPos)obj); break;
			case 1:                                 //изменена запись
				if (currSet.changed == null)
					currSet.changed = new HashSet<Record>();
				else if (currSet.changed.Contains(obj))//повтор существует
					break;
				currSet.changed.Add((Record)obj); break;
			case 2:                                 //создана запись
				if (currSet.created == null)
					currSet.created = new HashSet<Record>();
				else if (currSet.created.Contains(obj))//повтор существует
					break;
				currSet.created.Add((Record)obj); break;
			case 3:                                 //удалена запись
				if (currSet.deleted == null)
					currSet.deleted = new HashSet<Record>();
				else if (currSet.deleted.Contains(obj))//повтор существует
					break;
				currSet.deleted.Add((Record)obj); break;
			}
		}
		// отправить сформированный набор действий в стек
		 internal void complete() {
			// выталкивать верхний элемент при переполнении, иначе выдвигать на одну позицию
			if (pos == lev - 1)
				Array.Copy(stack, 1, stack, 0, lev - 1);
			else {
				pos++;
				max = pos;
				// A new set cuts off redo: every slot above the new position is cleared and max
				// drops to pos.
				Array.Clear(stack, max, lev - max);
			}
			stack[pos] = currSet;
			currSet = null;
			rel.miUnDo.Enabled = true;
			rel.miReDo.Enabled = false;
			rel.tc.reselect();
		}
		// отменить действия из стека
		 internal void undo() {
			// Undo is refused while a set is still being collected, because currSet is reused
			// below to gather the inverse actions.
			if (currSet != null || pos < 0) return;
			UndoSet us = stack[pos];
			// отменить перемещения персон
			if (us.moved != null)
				foreach (PersonPos p in us.moved)
					if (rel.pers.ContainsKey(p.id))
						add(0, rel.pers[p.id].setPos(p));
			// отменить удаления
			if (us.deleted != null)
				foreach (Record rr in us.deleted) {
					// A restored deletion is recorded as a deletion again, so redo removes it; Add
					// throws if the id is already present.
					if (rr is Person) {
						Person p = (Person)rr;
						add(3, p);
						rel.pers.Add(p.id, p);
					} else if (rr is Family) {
						Family f = (Family)rr;
						add(3, f);
						rel.fams.Add(f.id, f);
					} else {
						add(3, rr);
						rel.records.Add(rr.id, rr);
					}
				}
			// отменить создания
			if (us.created != null)
				foreach (Record rr in us.created) {
					if (rr is Person) {
						Person p = (Person)rr;
						add(2, p);
						rel.pers.Remove(p.id);
					} else if (rr is Family) {
						Family f = (Family)rr;
						add(2, f);
						rel.fams.Remove(f.id);
					} else {
						add(2, rr);
						rel.records.Remove(rr.id);
					}
				}
			// отменить изменения
			if (us.changed != null)
				foreach (Record rr in us.changed) {
					// The record currently in the tree is saved before the stored copy replaces
					// it, so the next swap can bring it back.
					if (rr is Person) {
						Person p = (Person)rr;
						// This indexer throws when the id is no longer in pers.
						add(1, rel.pers[p.id]);
						rel.pers.Remove(p.id);
						rel.pers.Add(p.id, p);
					} else if (rr is Family) {
						Family f = (Family)rr;
						add(1, rel.fams[f.id]);
						rel.fams.Remove(f.id);
						rel.fams.Add(f.id, f);
					} else if (rr is Header) {
						Header h = (Header)rr;
						add(1, rel.head);
						rel.head = h;
					} else {
						add(1, rel.records[rr.id]);
						rel.records.Remove(rr.id);
						rel.records.Add(rr.id, rr);
					}
				}
			// The slot now holds the inverse of what was undone, so redo at this position replays
			// it; after redo the slot again holds the original.
			stack[pos] = currSet;
			currSet = null;
			pos--;
			rel.miUnDo.Enabled = pos >= 0;
			rel.miReDo.Enabled = pos < max;
			rel.updateLists();
			rel.tc.reselect();
			rel.tc.Invalidate();
		}
		// восстановить действия из стека
		 internal void redo() {
			// Redo is only possible while sets remain above pos; complete clears them. Like undo,
			// it is refused while a set is still being collected, because currSet is reused below.
			if (currSet != null || pos >= max) return;
			pos++;
			UndoSet us = stack[pos];
			// повторять перемещения персон
			if (us.moved != null)
				foreach (PersonPos p in us.moved)
					if (rel.pers.ContainsKey(p.id))
						add(0, rel.pers[p.id].setPos(p));
			// повторять удаления
			if (us.deleted != null)
				foreach (Record rr in us.deleted) {
					if (rr is Person) {
						Person p = (Person)rr;
						add(3, p);
						rel.pers.Remove(p.id);
					} else if (rr is Family) {
						Family f = (Family)rr;
						add(3, f);
						rel.fams.Remove(f.id);
					} else {
						add(3, rr);
						rel.records.Remove(rr.id);
					}
				}
			// повторять создания
			if (us.created != null)
				foreach (Record rr in us.created) {
					if (rr is Person) {
						Person p = (Person)rr;
						add(2, p);
						rel.pers.Add(p.id, p);
					} else if (rr is Family) {
						Family f = (Family)rr;
						add(2, f);
						rel.fams.Add(f.id, f);
					} else {
						add(2, rr);
						rel.records.Add(rr.id, rr);
					}
				}
			// повторять изменения
			if (us.changed != null)
				foreach (Record rr in us.changed) {
					if (rr is Person) {
						Person p = (Person)rr;
						add(1, rel.pers[p.id]);
						rel.pers.Remove(p.id);
						rel.pers.Add(p.id, p);
					} else if (rr is Family) {
						Family f = (Family)rr;
						add(1, rel.fams[f.id]);
						rel.fams.Remove(f.id);
						rel.fams.Add(f.id, f);
					} else if (rr is Header) {
						Header h = (Header)rr;
						add(1, rel.head);
						rel.head = h;
					} else {
						add(1, rel.records[rr.id]);
						rel.records.Remove(rr.id);
						rel.records.Add(rr.id, rr);
					}
				}
			// Same swap as in undo: the set built while reapplying replaces the slot, so a later
			// undo reverses exactly what redo did.
			stack[pos] = currSet;
			currSet = null;
			rel.miUnDo.Enabled = pos >= 0;
			rel.miReDo.Enabled = pos < max;
			rel.updateLists();
			rel.tc.reselect();
			rel.tc.Invalidate();
		}
	}
	/// <summary>
	/// One user action: moved positions and records changed, deleted or created, each kept once.
	/// Empty kinds stay null.
	/// </summary>
	class UndoSet {
		internal HashSet<PersonPos> moved;
		internal HashSet<Record> changed, deleted, created;
	}
}
